/// <summary>
/// Orders DataGridView rows by the integer in their first cell, so "9" sorts before "10", unlike a
/// text comparison.
/// </summary>
internal class RowIdComparer : System.Collections.IComparer
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public int Compare(object x, object y)
    {
        System.Windows.Forms.DataGridViewRow firstRow = (System.Windows.Forms.DataGridViewRow)x;
        System.Windows.Forms.DataGridViewRow secondRow = (System.Windows.Forms.DataGridViewRow)y;
        int firstId = 0;
        // A null or non-integer value leaves the id at 0, so such rows sort together with rows
        // whose id is 0.
        int.TryParse(System.Convert.ToString(firstRow.Cells[0].Value), out firstId);
        int secondId = 0;
        int.TryParse(System.Convert.ToString(secondRow.Cells[0].Value), out secondId);
        return firstId.CompareTo(secondId);
    }
}
