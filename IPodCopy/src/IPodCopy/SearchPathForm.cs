using System.Windows.Forms;

namespace IPodCopy
{
    // Built by MainForm from the search folder that LoadOptions reads.
    public class SearchPathForm : Form
    {
        private string searchFolder;

        public SearchPathForm(string searchFolder)
        {
            this.searchFolder = searchFolder;
        }
    }
}
