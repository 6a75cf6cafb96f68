/*
 * Tests the Toolkit.Utility helpers: parsers for scraped number, date and flag text, rounding and
 * comparison, running averages, object-to-text and object-to-table output as shaped by the Display
 * attribute, and file and folder helpers. Row and Reading are fixtures whose Display attributes
 * rename a column, hide a property and give a number format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Toolkit.Utility;

namespace Tests.Toolkit
{
    public class Row
    {
        [Display(DisplayName = "Name of item")]
        public string Name { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Ignored, so neither GetObjectString nor ConvertToDataTable outputs it, and the table
        /// ends up with two columns.
        /// </summary>
        [Display(Ignore = true)]
        public List<int> Hidden { get; set; }
    }

    public class Reading
    {
        /// <summary>
        /// F2 gives 2.50 in the default text and in the table. Value, a boxed double with no
        /// pattern, prints as 1.5.
        /// </summary>
        [Display(Pattern = "F2")]
        public double? Level { get; set; }
        public object Value { get; set; }
    }

    [TestClass]
    public class HelperTests
    {
        [TestMethod]
        public void ScrapedTextParsers()
        {
            // 16.92 scaled by ten thousand gives 169200, and the trailing &nbsp; is dropped.
            Assert.AreEqual(169200L, "16.92万股&nbsp;".ToStockNumber());
            Assert.AreEqual(10712L, "10,712户".ToHouseHoldNumber());
            Assert.AreEqual(27.0, "27.00%".ToPercent());
            Assert.AreEqual(28987.65, "28,987.65元".ToMoney(), 1e-9);
            // Placeholder dashes parse to double.MinValue, not to zero and not to an exception.
            Assert.AreEqual(double.MinValue, "--".ToDouble());
            Assert.IsTrue("是".ToBool());
            // A bare "28" must throw exactly System.Exception, since ThrowsException does not
            // accept derived types.
            Assert.ThrowsException<Exception>(() => "28".ToMoney());
            // Empty parts between and after semicolons are skipped, so 1.5;;2; gives two values.
            CollectionAssert.AreEqual(new[] { 1.5, 2.0 }, "1.5;;2;".ToDoubleList().ToArray());
        }

        [TestMethod]
        public void DateAndNumberRules()
        {
            Assert.AreEqual(new DateTime(2015, 1, 1), "2015".ToDate());
            Assert.AreEqual(DateTime.MinValue, "--".ToDate());
            // The int is read as a yyyymmdd date: 20240131 plus one day rolls over into February
            // and gives 20240201.
            Assert.AreEqual(20240201, 20240131.AddDays(1));
            Assert.AreEqual(14, new DateTime(2024, 3, 1).ToSettlementDay());
            // -2.5 rounds away from zero to -3, where banker's rounding would give -2.
            Assert.AreEqual(-3.0, (-2.5).HalfAdjust());
            Assert.IsFalse(1.0.GreaterThan(1.0000005));
        }

        [TestMethod]
        public void AveragesTakeOnlyValuesUpToEachPoint()
        {
            // Window 3 over 1,2,3,4: the first points average what exists so far (1, then (1+2)/2
            // = 1.5), and the full windows give (1+2+3)/3 = 2 and (2+3+4)/3 = 3.
            CollectionAssert.AreEqual(new[] { 1.0, 1.5, 2.0, 3.0 }, new[] { 1.0, 2.0, 3.0, 4.0 }.GetAverageList(3).ToArray());
        }

        [TestMethod]
        public void NumbersInNullableAndObjectPropertiesAreFormatted()
        {
            var reading = new Reading { Level = 2.5, Value = 1.5 };
            // With the third flag set, both numbers print with six decimals and the F2 pattern is
            // not used.
            Assert.AreEqual("2.500000,1.500000", reading.GetObjectString(',', false, true));
            Assert.AreEqual("2.50,1.5", reading.GetObjectString(','));
            Assert.AreEqual("2.50", CommonUtils.ConvertToDataTable(new[] { reading }).Rows[0]["Level"]);
        }

        [TestMethod]
        public void ObjectTextAndTableUseDisplayNames()
        {
            var rows = new List<Row> { new Row { Name = "wall", Count = 2, Hidden = new List<int> { 1 } } };
            // A list gives a header line of display names and then one line per item, each ending
            // in the platform newline.
            Assert.AreEqual("Name of item,Count\r\nwall,2\r\n".Replace("\r\n", Environment.NewLine), rows.GetObjectString(','));
            // With true, a single object is wrapped as TypeName(name=value;...).
            Assert.AreEqual("Row(Name of item=wall;Count=2)", rows[0].GetObjectString(';', true));

            var table = CommonUtils.ConvertToDataTable(rows);
            Assert.AreEqual("wall", table.Rows[0]["Name of item"]);
            Assert.AreEqual(2, table.Columns.Count);
            // "c.*t" finding Count shows the match ignores case. "ount" returning null shows that
            // a plain substring is not enough.
            Assert.AreEqual("Count", table.GetColumn("c.*t").ColumnName);
            Assert.IsNull(table.GetColumn("ount"));
            table.Rows.Add(DBNull.Value, 3);
            // DBNull in the chosen column comes out as an empty string in the new table.
            Assert.AreEqual("", table.GetDataTable(new List<DataColumn> { table.Columns[0] }).Rows[1][0]);

            var clone = CommonUtils.Clone(rows[0]);
            // Clone is shallow: the list reference is shared, not copied.
            Assert.AreSame(rows[0].Hidden, clone.Hidden);
            Assert.AreEqual("wall", clone.Name);
        }

        [TestMethod]
        public void FileAndFolderHelpers()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var file = Path.Combine(dir, "sub", "prices.csv");
            FileUtils.Save(file, "价格,1");
            // The round trip adds one newline at the end of the text.
            Assert.AreEqual("价格,1" + Environment.NewLine, FileUtils.Load(file));

            // The path comes back unchanged and free, because the existing file was moved aside
            // under a prices_*.csv name.
            Assert.AreEqual(file, FileUtils.PrepareFileNameForWrite(file));
            Assert.IsFalse(File.Exists(file));
            Assert.AreEqual(1, Directory.GetFiles(Path.GetDirectoryName(file), "prices_*.csv").Length);

            FolderUtils.DeleteFolder(dir);
            Assert.IsFalse(Directory.Exists(dir));
        }
    }
}
