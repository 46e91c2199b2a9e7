/*
 * Checks ExcelUtility's conversion between a zero-based column plus a row and an A1-style cell
 * name, in both directions, and checks that FitImage scales a rectangle into a bound.
 */
using System.Drawing;
using ZTReportNet;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class ExcelUtilityTests
    {
        [Fact]
        public void CellStringAndIndexAgreeFromAToZZ()
        {
            // Column 27 is AB because A to Z take 0 to 25 and AA is 26. The row goes into the name
            // unchanged.
            Assert.Equal("AB5", ExcelUtility.GetCellString(27, 5));
            Assert.Equal("ZZ12", ExcelUtility.GetCellString(701, 12));

            // Column 701 is ZZ, the last two-letter column, so this loop round-trips every one-
            // and two-letter name.
            for (int column = 0; column <= 701; column++)
                Assert.Equal(new Point(column, 12), ExcelUtility.GetCellIndexPos(ExcelUtility.GetCellString(column, 12)));
        }

        [Fact]
        public void CellIndexDropsDollarsAndEmptyGivesOrigin()
        {
            Assert.Equal(new Point(1, 3), ExcelUtility.GetCellIndexPos("$B$3"));
            Assert.Equal(new Point(0, 0), ExcelUtility.GetCellIndexPos(""));
        }

        [Fact]
        public void FitImageKeepsRatioAndCentres()
        {
            RectangleF bound = new RectangleF(10, 20, 100, 100);

            RectangleF wide = new RectangleF(0, 0, 200, 100);
            ExcelUtility.FitImage(ref wide, bound);
            // A 200 by 100 rectangle halves to 100 by 50 and is centred vertically, so its top is
            // 20 + (100 - 50) / 2 = 45.
            Assert.Equal(new RectangleF(10, 45, 100, 50), wide);

            RectangleF tall = new RectangleF(0, 0, 100, 200);
            ExcelUtility.FitImage(ref tall, bound);
            Assert.Equal(new RectangleF(35, 20, 50, 100), tall);
        }
    }
}
