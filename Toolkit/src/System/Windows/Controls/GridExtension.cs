/*
 * Takes a snapshot of a WPF Grid's children, with their row, column and span settings, and then
 * edits the grid through that snapshot. GetLayout records the grid's row and column counts and one
 * cell per child. GridLayout finds cells by starting row or column. It removes a row by taking
 * that row's children out of the grid, deleting a row definition and moving later children up.
 * Children added to the grid after GetLayout are not in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace System.Windows.Controls
{
    public static class Extension
    {
        public static GridLayout GetLayout(this Grid grid)
        {
            GridLayout gridLayout = new GridLayout(grid);
            gridLayout.RowCount = grid.RowDefinitions.Count;
            gridLayout.ColumnCount = grid.ColumnDefinitions.Count;

            foreach (UIElement element in grid.Children)
            {
                Int32 rowIndex = Grid.GetRow(element);
                Int32 columnIndex = Grid.GetColumn(element);
                Int32 rowSpan = Grid.GetRowSpan(element);
                Int32 columnSpan = Grid.GetColumnSpan(element);

                GridLayoutCell gridLayoutCell = new GridLayoutCell()
                {
                    RowIndex = rowIndex,
                    ColumnIndex = columnIndex,
                    RowSpan = rowSpan,
                    ColumnSpan = columnSpan,
                    UIElement = element
                };

                gridLayout.Add(gridLayoutCell);
            }

            return gridLayout;
        }
    }

    public class GridLayout : List<GridLayoutCell>
    {
        public Grid Grid { get; protected set; }
        public Int32 RowCount { get; set; }
        public Int32 ColumnCount { get; set; }

        public GridLayout(Grid grid)
        {
            Grid = grid;
        }

        public void RemoveRow(Int32 rowIndex)
        {
            List<GridLayoutCell> removeControls = new List<GridLayoutCell>();
            // Cells are collected first because GetRowControls is a lazy filter over this list,
            // and removing from the list while it is being enumerated would throw. Only cells
            // whose starting row equals rowIndex are removed; spans are not considered.
            foreach (GridLayoutCell cell in GetRowControls(rowIndex))
            {
                Grid.Children.Remove(cell.UIElement);
                removeControls.Add(cell);
            }
            foreach (GridLayoutCell cell in removeControls)
            {
                this.Remove(cell);
            }
            // The last RowDefinition is removed whatever rowIndex is. The loop below then moves
            // every later cell up one row, so the remaining children keep their order with one row
            // fewer.
            Grid.RowDefinitions.RemoveAt(Grid.RowDefinitions.Count - 1);

            foreach (GridLayoutCell cell in this)
            {
                if (cell.RowIndex > rowIndex)
                {
                    cell.RowIndex -= 1;
                    Windows.Controls.Grid.SetRow(cell.UIElement, cell.RowIndex);
                }
            }
        }

        public UIElement GetControl(Int32 rowIndex, Int32 columnIndex)
        {
            // Only upper bounds are checked against the recorded counts, so a negative index finds
            // no cell and returns null.
            if (rowIndex >= RowCount || columnIndex >= ColumnCount)
            { throw new Exception("Out of scope"); }
            // Matches only the cell that starts at this position; a cell spanning over it from
            // another start is not found.
            GridLayoutCell result = this.FirstOrDefault(o => o.RowIndex == rowIndex && o.ColumnIndex == columnIndex);
            
            if (result == null)
            { return null; }
            return result.UIElement;
        }

        public IEnumerable<GridLayoutCell> GetRowControls(Int32 rowIndex)
        {
            if (rowIndex >= RowCount)
            { throw new Exception("Out of scope"); }
            return this.Where(o => o.RowIndex == rowIndex);
        }

        public IEnumerable<GridLayoutCell> GetColumnControls(Int32 columnIndex)
        {
            if (columnIndex >= ColumnCount)
            { throw new Exception("Out of scope"); }
            return this.Where(o => o.ColumnIndex == columnIndex);
        }

    }

    public class GridLayoutCell
    {
        public Int32 RowIndex { get; set; }
        public Int32 ColumnIndex { get; set; }
        public Int32 RowSpan { get; set; }
        public Int32 ColumnSpan { get; set; }
        public UIElement UIElement { get; set; }
    }
}
