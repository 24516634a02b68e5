/*
 * Holds one file or folder path as a node of a tree, with its child nodes in Paths, and turns that
 * tree into a WinForms drop-down menu. BuildMenus walks the tree depth first, and each node
 * without children becomes a clickable entry whose Name carries the full path, so one shared click
 * handler can tell the entries apart.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Firefly_X
{
    public class C_Pathdata
    {
        public bool IsFolder;
        public bool isRoot=false;
        public string FullPath="";
        public string FileName="";
        public string Extension="";
        public List<C_Pathdata> Paths = new List<C_Pathdata>();

        public C_Pathdata(string _fullpath, bool _isfolder)
        {
            FullPath = _fullpath;
            IsFolder = _isfolder;

            if (IsFolder)
            {
                Extension = "";
                // A folder's name is the last segment after the platform separator, so a path
                // ending in a separator gives an empty FileName.
                string[] parts = FullPath.Split(Path.DirectorySeparatorChar);
                if (parts != null && parts.Length > 0) FileName = parts[parts.Length - 1];
                else FileName = Path.GetDirectoryName(FullPath);
            }
            else
            {
                Extension = Path.GetExtension(FullPath);
                FileName = Path.GetFileNameWithoutExtension(FullPath);
            }
        }

        public bool IsValid()
        {
            if (FullPath == null) return false;

            if (IsFolder)
            {
                if (!Directory.Exists(FullPath)) return false;
            }
            else
            {
                if (!File.Exists(FullPath)) return false;
            }

            if (FileName == null) return false;

            return true;
        }

        public void BuildMenus(ToolStripMenuItem ti, EventHandler ev)
        {
            // Any node without children, including an empty folder, becomes a clickable leaf
            // rather than a submenu.
            if (Paths.Count == 0)
            {
                ToolStripItem ii = ti.DropDownItems.Add(FileName);
                ii.Click += ev;
                ii.Name = FullPath;
            }
            else
            {
                ToolStripMenuItem tii;
                // A root node adds no level of its own: its children go straight into the menu
                // passed in.
                if (isRoot) tii = ti;
                else
                {
                    tii = new ToolStripMenuItem(FileName);
                    ti.DropDownItems.Add(tii);
                }

                foreach (C_Pathdata cpd in Paths)
                {
                    cpd.BuildMenus(tii, ev);
                }
            }
        }
    }
}
