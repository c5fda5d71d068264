/*
 * Reads one user's font size, font name and skin from the users table, applies the skin globally
 * and pushes the font through every open form. ExecuteQuery picks OLE DB or SQL Server based on
 * the connection string. ApplyFontRecursive is also called by the preferences dialog.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;

public static class UIStyler
{
    public static void ApplyFontAndSkinFromUserSettings(string connectionString, int userId)
    {
        string sql = $"SELECT u_font, u_font_name, u_skin FROM users WHERE u_id = {userId}";
        // These defaults (8pt Arial with the Basic skin) are kept when no row matches, a column is
        // NULL or the query fails. Example: u_font 12 with a NULL u_font_name gives 12pt Arial.
        int fontSize = 8;
        string fontName = "Arial";
        string skin = "Basic";

        try
        {
            DataTable dt = ExecuteQuery(connectionString, sql);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                if (row["u_font"] != DBNull.Value) fontSize = Convert.ToInt32(row["u_font"]);
                if (row["u_font_name"] != DBNull.Value) fontName = row["u_font_name"].ToString();
                if (row["u_skin"] != DBNull.Value) skin = row["u_skin"].ToString();
            }
        }
        catch
        {
            // Use defaults on error
        }

        // The skin is set before the font walk, which copies ActiveSkinName onto each DevExpress
        // control.
        DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle(skin);
        Font userFont = new Font(fontName, fontSize);

        foreach (Form openForm in Application.OpenForms)
        {
            ApplyFontRecursive(openForm, userFont);
        }
    }

    public static void ApplyFontRecursive(Control parent, Font font)
    {
        if (parent == null) return;
        try
        {
            parent.Font = font;
            foreach (Control child in parent.Controls)
            {
                // Each child is assigned before the recursion, so every control below parent gets
                // the font and, if it is a DevExpress control, the current global skin. Parent
                // itself gets only the font. Any exception silently ends the walk at that level.
                child.Font = font;
                ApplyFontRecursive(child, font);
                if (child is DevExpress.XtraEditors.BaseControl devControl)
                {
                    devControl.LookAndFeel.UseDefaultLookAndFeel = false;
                    devControl.LookAndFeel.SkinName = DevExpress.LookAndFeel.UserLookAndFeel.Default.ActiveSkinName;
                }
            }
        }
        catch { }
    }

    private static DataTable ExecuteQuery(string connStr, string sql)
    {
        // A Jet provider or an .mdb path selects OLE DB. Anything else is treated as a SQL Server
        // connection string.
        if (connStr.Contains("Provider=Microsoft.Jet.OLEDB") || connStr.Contains(".mdb"))
        {
            using (var conn = new OleDbConnection(connStr))
            {
                var dt = new DataTable();
                conn.Open();
                using (var adapter = new OleDbDataAdapter(sql, conn))
                {
                    adapter.Fill(dt);
                }
                return dt;
            }
        }
        else
        {
            using (var conn = new SqlConnection(connStr))
            {
                var dt = new DataTable();
                conn.Open();
                using (var adapter = new SqlDataAdapter(sql, conn))
                {
                    adapter.Fill(dt);
                }
                return dt;
            }
        }
    }
}
