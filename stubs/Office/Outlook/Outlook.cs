// Stand-in for the Outlook interop assembly (Microsoft.Office.Interop.Outlook, the Outlook PIA).
// Outlook is a host program and is not rebuilt: this Application keeps plain state - the profile
// the MAPI session logged on with, the items of each default folder - so that the VB code generated
// by RALBETO.VC.Engine compiles and runs here. Visible, WindowState and DisplayAlerts are here
// because that generated code sets them. There is no COM here: CreateObject("Outlook.Application")
// finds this class by its ProgId.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlWindowState
    {
        olMaximized = 0,
        olMinimized = 1,
        olNormalWindow = 2
    }

    public enum OlDefaultFolders
    {
        olFolderInbox = 6
    }

    [ProgId("Outlook.Application")]
    public class Application
    {
        public Application()
        {
            Session = new NameSpace();
        }

        public bool Visible { get; set; }

        public OlWindowState WindowState { get; set; }

        public bool DisplayAlerts { get; set; }

        public NameSpace Session { get; }

        /// <summary>True once Quit has run: the stand-in's way to tell that Outlook was closed.</summary>
        public bool HasQuit { get; private set; }

        /// <summary>Outlook knows one namespace, "MAPI".</summary>
        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
                throw new COMException("Could not complete the operation. One or more parameter values are not valid.");
            return Session;
        }

        public void Quit()
        {
            Session.Logoff();
            HasQuit = true;
        }
    }

    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, Folder> _folders = new Dictionary<OlDefaultFolders, Folder>();

        /// <summary>The profile of the session, empty while not logged on.</summary>
        public string CurrentProfileName { get; private set; } = string.Empty;

        public void Logon(object Profile = null, object Password = null, object ShowDialog = null, object NewSession = null)
        {
            CurrentProfileName = Convert.ToString(Profile);
        }

        public void Logoff()
        {
            CurrentProfileName = string.Empty;
        }

        public Folder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (CurrentProfileName.Length == 0)
                throw new COMException("The operation failed: there is no open session.");
            if (!_folders.TryGetValue(FolderType, out var folder))
                _folders[FolderType] = folder = new Folder();
            return folder;
        }
    }

    public class Folder
    {
        public Folder()
        {
            Items = new Items();
        }

        public Items Items { get; }
    }

    public class Items : IEnumerable
    {
        private readonly List<MailItem> _items = new List<MailItem>();

        public int Count => _items.Count;

        public MailItem Add()
        {
            var item = new MailItem(this);
            _items.Add(item);
            return item;
        }

        /// <summary>Enumerates a copy, so that items can be deleted while walking the folder.</summary>
        public IEnumerator GetEnumerator() => _items.ToArray().GetEnumerator();

        internal void Remove(MailItem item) => _items.Remove(item);
    }

    public class MailItem
    {
        private readonly Items _items;

        internal MailItem(Items items)
        {
            _items = items;
        }

        public string Subject { get; set; }

        public string Body { get; set; }

        public void Delete() => _items.Remove(this);
    }
}
