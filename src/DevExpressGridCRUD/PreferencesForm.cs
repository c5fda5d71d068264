/*
 * Defines a plain class, not derived from Form, with a components field left null and an empty
 * constructor.
 */
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;

namespace DevExpressGridCRUD
{
    class PreferencesForm
    {
        // Βασικές μεταβλητές της κλάσης
        private System.ComponentModel.IContainer components = null;
        public PreferencesForm()
        {
        }
    }
}
