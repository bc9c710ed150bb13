/*
 * A tree node tied to a DirectoryEx, labelled with its directory name, that paints its own
 * selection and focus states through colours. Two flags track the states. Focus colouring (red,
 * white text) wins over selection colouring (dark blue, white text), and a node with neither shows
 * black text on transparent.
 */
using System.Windows.Forms;
using System.Drawing;

namespace DirectoryTreeEx
{
    // explorer-like TreeNode
    public class TreeNodeEx : TreeNode
    {
        public TreeNodeEx(DirectoryEx Dir)
        {
            dir = Dir;
            Text = dir.dir.Name;
        }
        public DirectoryEx dir;
        
        public bool LocalSelected;
        public bool LocalFocused;

        /// <summary>
        /// Toggles focus: a second call removes it and restores the selection or plain colours
        /// according to LocalSelected.
        /// </summary>
        public void Focus()
        {
            if (!LocalFocused)
            {
                BackColor = Color.Red;
                ForeColor = Color.White;
                LocalFocused = true;
            }
            else
            {
                if (!LocalSelected)
                {
                    BackColor = Color.Transparent;
                    ForeColor = Color.Black;
                }
                else
                {
                    BackColor = Color.DarkBlue;
                    ForeColor = Color.White;
                }
                LocalFocused = false;

            }
        }
        public void Select()
        {
            // Selecting a focused node keeps the focus colours, as DeSelect does.
            if (!LocalFocused)
            {
                BackColor = Color.DarkBlue;
                ForeColor = Color.White;
            }
            LocalSelected = true;
        }
        /// <summary>
        /// Clearing selection leaves a focused node red.
        /// </summary>
        public void DeSelect()
        {
            if (!LocalFocused)
            {
                BackColor = Color.Transparent;
                ForeColor = Color.Black;
            }
            else
            {
                BackColor = Color.Red;
                ForeColor = Color.White;

            }
            LocalSelected = false;
        }
    }
}
