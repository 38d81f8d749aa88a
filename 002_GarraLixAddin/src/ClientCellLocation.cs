/*
 * Pairs a web-service CellLocation with its Excel cell, and splits lists of such pairs into an
 * array of locations and a list of ranges. Both helpers keep list order, so index i in each result
 * refers to the same pair.
 */
using System;
using System.Collections;

using Excel = GarraLix.Excel9.Interop;
using LCWebService = GarraLix.Addin.GarraLixWebService;

namespace GarraLix.Addin
{
    public class ClientCellLocation
    {
        public readonly LCWebService.CellLocation CellLocation = null;
        public readonly Excel.Range Cell = null;

        public ClientCellLocation(LCWebService.CellLocation cellLocation, Excel.Range cell)
        {
            // Both references must be non-null; each is checked before any field is set.
            Utility.Verify(cellLocation != null, "CellLocation parameter can not be null");
            Utility.Verify(cell != null, "Cell parameter can not be null");

            CellLocation = cellLocation;
            Cell = cell;
        }

        /// <summary>
        /// Every list item must be a ClientCellLocation, or the cast throws InvalidCastException;
        /// an empty list gives an empty array, not null.
        /// </summary>
        public static LCWebService.CellLocation[] CopyCellLocationsToArray(ArrayList clientCellLocationList)
        {
            LCWebService.CellLocation[] cellLocations = new LCWebService.CellLocation[clientCellLocationList.Count];
            for (int i = 0; i < clientCellLocationList.Count; i++)
            {
                ClientCellLocation data = (ClientCellLocation)clientCellLocationList[i];
                LCWebService.CellLocation cellLocation = data.CellLocation;
                cellLocations.SetValue(cellLocation, i);
            }

            return cellLocations;
        }

        /// <summary>
        /// Same order and cast rules as CopyCellLocationsToArray, so this list lines up with that
        /// array index by index.
        /// </summary>
        public static ArrayList CopyRangesToArrayList(ArrayList clientCellLocationList)
        {
            ArrayList cellRangeList = new ArrayList();
            for (int i = 0; i < clientCellLocationList.Count; i++)
            {
                ClientCellLocation data = (ClientCellLocation)clientCellLocationList[i];
                cellRangeList.Add(data.Cell);
            }

            return cellRangeList;
        }
    }
}
