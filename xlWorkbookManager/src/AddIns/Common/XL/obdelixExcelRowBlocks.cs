/*
 * Splits an Excel range into consecutive row blocks addressed by a 1-based index from LowerBound
 * to UpperBound. Setting Range counts its rows and resets the block size to the whole range. The
 * constructor then applies the requested size, which is capped at the row count and recomputes
 * Count. The indexer takes each block's first row and resizes it, so the last block holds only the
 * leftover rows.
 */
using System;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace ObroVik.AddIns.Common.XL
{
    public sealed class obdelixExcelRowBlocks
    {
        private Excel.Range _Range;
        private int _RangeRowsCount;
        private int _RowsPerBlock;

        public readonly int LowerBound = 1; //as Excel.Range.Rows collection starts from 1

        public obdelixExcelRowBlocks(Excel.Range ARange, int RowsPerBlock)
        {            
            // Range must be set first, because its setter fills _RangeRowsCount and overwrites
            // RowsPerBlock with the full row count.
            this.Range = ARange;
            this.RowsPerBlock = RowsPerBlock;
        }

        public Excel.Range Range
        {
            get { return _Range; }
            set
            {
                _Range = value;
                _RangeRowsCount = this.Range.Rows.Count;
                this.RowsPerBlock = _RangeRowsCount;
            }
        }

        public Excel.Range this[int index]
        {
            get
            {
                if (index < this.LowerBound || index > this.UpperBound)
                    throw new EObdelixExcelUtilsException(string.Format("Index {0} is out of bounds", index), 204);

                Excel.Range result = null;
                Excel.Range firstRow = null;
                try
                {
                    int currentRowsSize = RowsPerBlock;

                    // Example: 10 rows in blocks of 4 gives Count 3; block 3 starts at row 9 and
                    // holds 10 % 4 = 2 rows instead of 4.
                    if ((index == this.UpperBound) && ((this._RangeRowsCount % this.RowsPerBlock) > 0))
                    {
                        currentRowsSize = this._RangeRowsCount % this.RowsPerBlock;
                    }

                    firstRow = (Excel.Range)this.Range.Rows[(index - 1) * RowsPerBlock + 1, System.Reflection.Missing.Value];
                    result = firstRow.get_Resize(currentRowsSize, System.Reflection.Missing.Value);
                    
                    return result;
                }
                finally
                {
                    // Only the temporary first-row reference is released here; the returned block
                    // belongs to the caller.
                    obdelixUtils.ReleaseComObject(firstRow);
                }
            }
        }

        public int RowsPerBlock
        {
            get { return _RowsPerBlock; }
            private set
            {
                // A block larger than the range is capped to one block of every row.
                if (value > _RangeRowsCount)
                {
                    _RowsPerBlock = _RangeRowsCount;
                }
                else
                {
                    _RowsPerBlock = value;
                }

                // Count rounds up, so a partial final block still gets an index.
                this.Count = _RangeRowsCount / _RowsPerBlock;
                if ((_RangeRowsCount % _RowsPerBlock) > 0)
                    this.Count += 1;
            }
        }

        public int Count { get; private set; }
        public int UpperBound
        {
            get { return Count; }
        }
    }   
}
