// Stand-in for Revit's API (RevitAPI.dll), written from the add-in's calls so that it builds and
// its tests run without Revit; not Autodesk's code. The host's application and its events.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

#pragma warning disable CS0067 // the host raises these events

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>
        /// Autodesk's sign-in service is not rebuilt: nobody is signed in unless a test says so.
        /// </summary>
        public static bool IsLoggedIn { get; set; }

        public string LoginUserId { get; set; }
    }

    public class ControlledApplication
    {
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
        public event EventHandler<FamilyLoadedIntoDocumentEventArgs> FamilyLoadedIntoDocument;
    }
}

namespace Autodesk.Revit.DB.Events
{
    public enum UndoOperation
    {
        TransactionCommitted = 0,
        TransactionUndone = 1,
        TransactionRedone = 2,
        TransactionRolledBack = 3,
        TransactionGroupRolledBack = 4
    }

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentCreatedEventArgs : DocumentEventArgs
    {
        public DocumentCreatedEventArgs(Document document) : base(document) { }
    }

    public class DocumentOpeningEventArgs : EventArgs { }

    public class DocumentOpenedEventArgs : DocumentEventArgs
    {
        public DocumentOpenedEventArgs(Document document) : base(document) { }
    }

    public class DocumentClosingEventArgs : DocumentEventArgs
    {
        public DocumentClosingEventArgs(Document document) : base(document) { }
    }

    public class DocumentClosedEventArgs : EventArgs { }

    public class DocumentSavedEventArgs : DocumentEventArgs
    {
        public DocumentSavedEventArgs(Document document) : base(document) { }
    }

    public class FamilyLoadedIntoDocumentEventArgs : DocumentEventArgs
    {
        public FamilyLoadedIntoDocumentEventArgs(Document document) : base(document) { }
    }

    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document _document;
        private readonly ICollection<ElementId> _added, _modified, _deleted;

        public DocumentChangedEventArgs(Document document, UndoOperation operation, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            _document = document; Operation = operation; _added = added; _modified = modified; _deleted = deleted;
        }

        public UndoOperation Operation { get; }
        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added;
        public ICollection<ElementId> GetModifiedElementIds() => _modified;
        public ICollection<ElementId> GetDeletedElementIds() => _deleted;
    }
}
