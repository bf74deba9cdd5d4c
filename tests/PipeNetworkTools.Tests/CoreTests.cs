using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace PipeNetworkTools.Tests
{
    public class CoreTests
    {
        [Fact]
        public void NetworkIdsAreFoundInTheDrawing()
        {
            var doc = TestDrawing.Open();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                Assert.Single(GenPipeNetworkFunctions.GetPipeNetworkIdsInDwg());
            }
        }
    }
}
