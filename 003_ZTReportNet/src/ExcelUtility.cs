/*
 * Converts between spreadsheet cell addresses and numeric positions, and fits one rectangle inside
 * another. GetCellIndexPos parses an address into a zero-based column and the row as written.
 * GetColumnString turns a column back into letters with the help of getPower and getInterval, and
 * GetCellString appends a row. FitImage sizes pictures that are placed over cells.
 */
using System;
using System.Drawing;

namespace ZTReportNet
{
    public class ExcelUtility
    {
        /// <summary>
        /// Scales rcImage up or down by a single factor so that it fits inside rcBound, then
        /// centres it there; a 200x100 image in a 100x100 bound compares 2 &gt; 1, picks ratio 0.5
        /// and becomes 100x50 at a Y offset of 25.
        /// </summary>
        public static void FitImage(ref RectangleF rcImage, RectangleF rcBound)
        {
            float ratio;
            // 가로비율이 크면 가로길이에 맞춰서 꽉 차게 늘이고
            // 세로비율이 크면 세로길이에 맞춰서 꽉 차게 늘인다
            if (rcImage.Width / rcBound.Width > rcImage.Height / rcBound.Height)
            {
                ratio = rcBound.Width / rcImage.Width;
            }
            else
            {
                ratio = rcBound.Height / rcImage.Height;
            }
            rcImage.Width *= ratio;
            rcImage.Height *= ratio;
            rcImage.X = rcBound.X + (rcBound.Width - rcImage.Width) / 2;
            rcImage.Y = rcBound.Y + (rcBound.Height - rcImage.Height) / 2;
        }

        // 셀 인덱스
        //===============================================================
        public static Point GetCellIndexPos(string strCell)
        {
            // Letters at positions 0 and 1 build X with A as 0, so "B3" gives (1, 3) and "AB12"
            // gives X = 26 + 1 = 27; every digit, wherever it appears, is appended to Y in
            // decimal.
            strCell = strCell.Replace("$", string.Empty);

            Point pt = new Point(0, 0);
            if (0 == strCell.Length)
                return pt;

            strCell = strCell.ToUpper();
            int nLength = strCell.Length;
            for (int i = 0; i < nLength; i++)
            {
                if ('/' < strCell[i] && strCell[i] < ':') // 하한:0(48), 상한:9(57)
                {
                    int nDigit = strCell[i] - '0';
                    if (Convert.ToBoolean(pt.Y))
                    {
                        pt.Y *= 10;
                        pt.Y += nDigit;
                    }
                    else
                    {
                        pt.Y += nDigit;
                    }
                }
                else if ('@' < strCell[i] && strCell[i] < '[') // 하한:A(65), 상한:Z(90)
                {
                    int nLetter = strCell[i] - 'A';
                    if (nLetter >= 0)
                    {
                        if (i == 0)
                        {
                            pt.X = nLetter;
                        }
                        else if (i == 1)
                        {
                            if (0 == pt.X)
                            {
                                pt.X = 26;
                            }
                            else
                            {
                                pt.X += 1;
                                pt.X *= 26;
                            }
                            pt.X += nLetter;
                        }
                    }
                }
            }

            return pt;
        }

        public static long getInterval(long power)
        {
            // Counts the column names that have 1 to power letters, the sum 26 + 26^2 + ...: power
            // 0 gives 0, 1 gives 26 and 2 gives 702.
            return (long)(Math.Pow(26, (power + 1)) - 26) / 25;
        }

        //method for calculating power
        public static long getPower(long num, long power)
        {
            // Recurses upward from power to the smallest letter count whose getInterval exceeds
            // num, so 30 passes 26 and stops at 702, returning 2.
            if (0 == num)
                return 1;

            if (num < getInterval(power))
            {
                return power;
            }
            return getPower(num, power + 1);
        }

        //method for getting a->z
        public static char get2Ascii(int intColumn)
        {
            return (char)('A' + intColumn);
        }

        public static string GetColumnString(int nCell)
        {
            // Subtracts the count of all shorter names, then writes the remainder in base 26 with
            // A as 0: for 30 that is power 2, interval 26 and remainder 4, so digits 0 and 4 give
            // "AE", while 0 gives "A".
            string ret = "";
            int tempCol = 0;
            long power = getPower(nCell, 0);
            long cell_power = power - 1;
            long interval = getInterval(cell_power);
            long cell_remained = nCell - interval;

            for (; 0 < power; power--)
            {
                tempCol = (int)(cell_remained / (long)Math.Pow(26, ((power - 1))));
                ret += get2Ascii(tempCol);
                cell_remained -= ((long)(Math.Pow(26, ((power - 1))))) * tempCol;
            }

            return ret;
        }

        public static string GetCellString(int nColumn, int nRow)
        {
            // Takes a zero-based column and the row as given, so (1, 3) yields "B3".
            return string.Format("{0}{1}", GetColumnString(nColumn), nRow);
        }
        //===============================================================
    }
}
