#region Using

using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

#endregion

namespace KSP_Part_Lister
{
	/// <summary>
	/// Compares two ListViewItems by the text in one column: numbers by value, other texts as text.
	/// </summary>
	class ListViewItemComparer: IComparer
	{
		private Int32 column;
		private Boolean ascending;

		/// <summary>
		/// Returns a new comparer for a column and a direction.
		/// </summary>
		/// <param name="column">The index of the column to compare.</param>
		/// <param name="ascending">False reverses the order.</param>
		public ListViewItemComparer(Int32 column, Boolean ascending)
		{
			this.column = column;
			this.ascending = ascending;
		}

		/// <summary>
		/// Compares the two items' texts in the column; two numbers, as part.cfg writes them,
		/// compare by value.
		/// </summary>
		/// <param name="x">The first ListViewItem.</param>
		/// <param name="y">The second ListViewItem.</param>
		/// <returns>Less than zero when x comes first, zero when equal, else more than zero.</returns>
		public Int32 Compare(Object x, Object y)
		{
			String textX = ((ListViewItem)x).SubItems[this.column].Text;
			String textY = ((ListViewItem)y).SubItems[this.column].Text;
			Double numberX, numberY;
			Int32 result;
			if (Double.TryParse(textX, NumberStyles.Float, CultureInfo.InvariantCulture, out numberX) &
				Double.TryParse(textY, NumberStyles.Float, CultureInfo.InvariantCulture, out numberY))
			{
				result = numberX.CompareTo(numberY);
			}
			else
			{
				result = String.Compare(textX, textY);
			}
			return this.ascending ? result : -result;
		}
	}
}
