// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): documents, their locks and command
// events, and the document manager. A document is a drawing text file (see DatabaseServices/DBObject.cs)
// opened into an in-memory Database; the host runner opens one and raises the command events around the
// commands it runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        /// <summary>The command's global name in upper case, as the host reports it.</summary>
        public string GlobalCommandName { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    /// <summary>A lock on a document, released by Dispose (one process and one document user here: nothing to exclude).</summary>
    public sealed class DocumentLock : IDisposable
    {
        internal DocumentLock() { }

        public void Dispose() { }
    }

    public sealed class Document
    {
        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        /// <summary>The drawing's full file name.</summary>
        public string Name { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        /// <summary>Per-document data that applications keep while the document is open.</summary>
        public Hashtable UserData { get; } = new Hashtable();

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;

        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>The host types the text on its command line once the current command ends; no command line reads it here, so it is written to standard output.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) =>
            Console.WriteLine("[command line] " + command);

        /// <summary>Host side: raised by the host runner before it runs a command.</summary>
        public void RaiseCommandWillStart(string globalCommandName) =>
            CommandWillStart?.Invoke(this, new CommandEventArgs(globalCommandName.ToUpperInvariant()));

        /// <summary>Host side: raised by the host runner after a command has run.</summary>
        public void RaiseCommandEnded(string globalCommandName) =>
            CommandEnded?.Invoke(this, new CommandEventArgs(globalCommandName.ToUpperInvariant()));

        public override string ToString() => Name;
    }

    public sealed class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _documents = new List<Document>();
        private Document _active;

        internal DocumentCollection() { }

        public Document MdiActiveDocument
        {
            get => _active;
            set => Activate(value);
        }

        public Document CurrentDocument => _active;

        /// <summary>
        /// True outside document-context commands (plug-in start, ribbon handlers, Session commands, modeless
        /// windows); the host runner sets it false while it runs a command in document context.
        /// </summary>
        public bool IsApplicationContext { get; set; } = true;

        /// <summary>Runs the callback in command context. The host runs it once it can start a command; here it runs at once.</summary>
        public Task ExecuteInCommandContextAsync(Func<object, Task> callback, object data)
        {
            bool wasApplicationContext = IsApplicationContext;
            IsApplicationContext = false;
            try
            {
                return callback(data);
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
            finally
            {
                IsApplicationContext = wasApplicationContext;
            }
        }

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDeactivated;
        public event DocumentCollectionEventHandler DocumentBecameCurrent;
        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        /// <summary>Opens a drawing text file as a new document and makes it the active one.</summary>
        public Document Open(string fileName)
        {
            Database db = new Database(false, false);
            db.ReadStubDrawing(fileName);
            return AddDocument(new Document(db, Path.GetFullPath(fileName)));
        }

        private Document AddDocument(Document document)
        {
            _documents.Add(document);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
            Activate(document);
            return document;
        }

        private void Activate(Document document)
        {
            if (document == _active)
                return;
            if (document != null && !_documents.Contains(document))
                throw new ArgumentException("The document does not belong to this collection.");
            if (_active != null)
                DocumentToBeDeactivated?.Invoke(this, new DocumentCollectionEventArgs(_active));
            _active = document;
            HostApplicationServices.WorkingDatabase = document?.Database;
            if (document == null)
                return;
            DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(document));
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(document));
        }

        public IEnumerator GetEnumerator() => _documents.GetEnumerator();
    }
}
