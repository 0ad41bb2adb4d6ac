/*
 * One table row of up to 100 cell strings, plus a static unit array shared by every row that holds
 * each column's unit symbol.
 */
using System;

public class Row {
    
    public string[] field = new string[100];
    
    public static string[] unit = new string[100];

    /// <summary>
    /// Counts non-null, non-empty cells, so blank cells between filled ones are not counted.
    /// </summary>
    public int count()
    {
        int c = 0;
        foreach (string s in field) {
            if (s!=null && s.Length>0)
                c++;
        }
        return c;
    }
    
    public static void ClearUnits()
    {
        // Resets the shared units for all rows at once.
        for (int i = 0;i<unit.Length; i++)
            unit[i] = null;
    }
    
    public static void ShowUnits()
    {
        
        foreach (string s in unit) {
            Console.Write("[{0}] \t", s);
        }
        
        Console.WriteLine();
    }
    
    public void show() {
        foreach (string s in field) {
            Console.Write(" {0} \t", s);
        }
        
        Console.WriteLine();
        
    }
}
