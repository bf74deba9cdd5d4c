/*
 * Keeps one shared crossings collection, expressions collection and crossing-table collection in
 * static fields. Each getter builds its instance on first read, so a getter never hands back null.
 * The setters and LoadCollections replace these instances for every later caller.
 */
namespace CysaVia
{
    public static class CysaVia
    {
        private static CrossingsCollection _crossingsCollection;
        private static ExpressionsCollection _expressionsCollection;
        private static CrossingTableCollection _crossingTableCollection;

        public static CrossingsCollection CrossingsCollection
        {
            get 
            {
                // A setter may assign null; the next read then constructs a fresh instance in its
                // place.
                if (_crossingsCollection == null)
                {
                    _crossingsCollection = new CrossingsCollection();
                }
                return _crossingsCollection; 
            }
            set => _crossingsCollection = value; 
        }
        public static ExpressionsCollection ExpressionsCollection
        {
            get 
            {
                if (_expressionsCollection == null)
                {
                    _expressionsCollection = new ExpressionsCollection();
                }
                return _expressionsCollection; 
            }
            set => _expressionsCollection = value; 
        }
        public static CrossingTableCollection CrossingTableCollection
        {
            get 
            {
                if (_crossingTableCollection == null)
                {
                    _crossingTableCollection = new CrossingTableCollection();
                }
                return _crossingTableCollection; 
            }
            set => _crossingTableCollection = value; 
        }

        public static void SaveCollections()
        {
        }

        /// <summary>
        /// Discards all three current instances for new ones. References callers already hold keep
        /// pointing at the old objects. The ExpressionsCollection constructor also queries
        /// Globals.Drawing.
        /// </summary>
        public static void LoadCollections()
        {
            _crossingsCollection = new CrossingsCollection();
            _crossingTableCollection = new CrossingTableCollection();
            _expressionsCollection = new ExpressionsCollection();
        }
    }
}
