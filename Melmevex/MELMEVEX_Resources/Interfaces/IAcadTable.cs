using System.Collections.Generic;
using MELMEVEX_Resources.Interfaces.Styles;

namespace MELMEVEX_Resources.Interfaces
{
    public interface IAcadTable : IEntity
    {
        /// <summary>Rebuilds the table from rows of cell texts laid out by a table style.</summary>
        bool UpdateTable(List<string[]> content, ITableStyle tableStyle);
    }
}
