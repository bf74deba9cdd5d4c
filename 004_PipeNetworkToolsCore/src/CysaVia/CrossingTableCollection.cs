/*
 * Stores crossing tables in the drawing under one collection key, building each table from its
 * Xrecord data when the collection is loaded. Contains and Remove both refresh the collection
 * through GetCollectibles before scanning it. Remove raises IsModifying around the scan. Update
 * hands the table to the base update and then raises OnModified, so listeners hear of the change
 * even when the base update is the only step that touched the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PipeNetworkToolsCore.Classes;
using PipeNetworkToolsCore.Objects;
using PipeNetworkToolsCore.Objects.Labels;

using MELMEVEX_Resources;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Labels;

#pragma warning disable CS1591
namespace CysaVia
{ 
    public class CrossingTableCollection : PnptStyleCollectionBase
	{
		private const string key = "Melmevex_PipeCrossingTables";

		public override List<KeyValuePair<string, Type>> CollectibleKeys => new List<KeyValuePair<string, Type>>
		{
			new KeyValuePair<string, Type>(key, typeof(PipeCrossing))
		};

        public CrossingTableCollection() : base(key)
		{

		}
		protected override List<ICollectible> ReadFromDrawing(string styleKey)
		{
			var retVal = new List<ICollectible>();
			if (styleKey == key)
			{
				// Only entries whose runtime type is exactly CrossingTable pass; subclasses of it
				// are dropped by this exact type comparison.
				retVal = ReadFromDrawing().Where(s => s.GetType() == typeof(CrossingTable)).ToList();
			}
            return retVal;
		}

		protected override ICollectible ConvertXrecordDataToCollectible(List<KeyValuePair<string, object>> data, KeyValuePair<string, Type> contentKeyPair)
		{
            ICollectible retVal = null;
			if (contentKeyPair.Key == key)
			{
				retVal = new CrossingTable(data);
			}
			else
			{
				// Any other key yields an empty CollectibleBase rather than null.
				retVal = new CollectibleBase();
            }
            return retVal;
		}

		protected bool Contains(IPipeCrossingTable crossingTable)
		{
			GetCollectibles();
			var q = new List<IPipeCrossingTable>();
			foreach (var c in collectibles)
			{
				// Every loaded collectible must be a CrossingTable, since any other type makes
				// this cast throw.
				q.Add((CrossingTable)c);
			}
			return q.Contains(crossingTable);
		}

		protected void Remove(IPipeCrossingTable crossingTable)
		{
			IsModifying = true;
			GetCollectibles();
			// Scanning from the end removes only the last matching entry; the break stops after
			// one removal, so duplicates earlier in the list stay.
			for (int i = collectibles.Count - 1; i >= 0; i--)
			{
				if (collectibles[i].Equals(crossingTable))
				{
					Remove(i);
					break;
				}
			}
			IsModifying = false;
		}

		public void Update(IPipeCrossingTable crossingTable)
		{
			Update((ICollectible)crossingTable);
            OnModified();
		}

	}
}
#pragma warning restore CS1591
