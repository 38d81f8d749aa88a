/*
 * Pairs a web-service CellData with the Excel cell it belongs to, and splits lists of such pairs
 * into an array of CellData and a list of ranges. Both helpers walk the list in order, so index i
 * in either result comes from the same pair.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Excel = GarraLix.Excel9.Interop;
using LCWebService = GarraLix.Addin.GarraLixWebService;

namespace GarraLix.Addin
{
    public class ClientCellData
    {
        public readonly LCWebService.CellData CellData = null;
        public readonly Excel.Range Cell = null;

        public ClientCellData(LCWebService.CellData cellData, Excel.Range cell)
        {
            // Both references must be non-null; each is checked before any field is set.
            Utility.Verify(cellData != null, "CellData parameter can not be null");
            Utility.Verify(cell != null, "Cell parameter can not be null");

            CellData = cellData;
            Cell = cell;
        }

        /// <summary>
        /// Every list item must be a ClientCellData, or the cast throws InvalidCastException; an
        /// empty list gives an empty array, not null.
        /// </summary>
        public static LCWebService.CellData[] CopyCellDatasToArray(ArrayList clientCellDataList)
        {
            LCWebService.CellData[] cellDatas = new LCWebService.CellData[clientCellDataList.Count];
            for (int i = 0; i < clientCellDataList.Count; i++)
            {
                ClientCellData data = (ClientCellData)clientCellDataList[i];
                LCWebService.CellData cellData = data.CellData;
                cellDatas.SetValue(cellData, i);
            }

            return cellDatas;
        }

        public static ArrayList CopyRangesToArrayList(ArrayList clientCellDataList)
        {
            ArrayList cellRangeList = new ArrayList();
            for (int i = 0; i < clientCellDataList.Count; i++)
            {
                ClientCellData data = (ClientCellData)clientCellDataList[i];
                cellRangeList.Add(data.Cell);
            }

            return cellRangeList;
        }
    }
}
