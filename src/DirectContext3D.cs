/*
 * Highlights Revit elements in 3D views by creating one RevitElementDrawingServer per element and
 * adding it to Revit's DirectContext3D multi-server service, and later removes those servers for
 * one document or for all documents. The constructor stores the instance in Instance, and the
 * static Highlight and Remove methods forward to it; if no instance exists, they do nothing. The
 * instance also handles DocumentClosing, so a closing document's servers are removed without
 * refreshing its views. It tracks the servers it created and the documents that received
 * highlights, so views can be refreshed after a global removal.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.UI;
using WelvaTra.Shared.Revit;

namespace WelvaTra.Revit.Rooms3D
{
    public class DirectContext3D
    {
        /// <summary>
        /// Set only after the DocumentClosing handler is attached; if subscribing throws, it stays
        /// null and the static calls become no-ops.
        /// </summary>
        internal static DirectContext3D Instance { get; private set; }

        private readonly List<RevitElementDrawingServer> _servers = new List<RevitElementDrawingServer>();

        /// <summary>
        /// Documents that received highlights; used to refresh their views when all highlights are
        /// removed at once.
        /// </summary>
        private readonly HashSet<Document> _documents = new HashSet<Document>();

        public DirectContext3D(UIControlledApplication application)
        {
            try
            {
                application.ControlledApplication.DocumentClosing += OnDocumentClosing;
                Instance = this;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void OnShutdown(UIControlledApplication application)
        {
            try
            {
                application.ControlledApplication.DocumentClosing -= OnDocumentClosing;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs args)
        {
            try
            {
                // Views are not refreshed because the document is closing.
                UnregisterRevitElementServers(new UIDocument(args.Document), false);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public static void HighlightElements(UIDocument uiDocument, HashSet<Element> elements, XYZ offset, double highlightScale = 1.005)
        {
            // Pairs each element with a null link instance, so no link origin is added to the
            // offset.
            Instance?.RegisterRevitElementServers(uiDocument, elements.ToDictionarySafe(t => t, t => (RevitLinkInstance)null), offset, highlightScale);
        }

        public static void HighlightElements(UIDocument uiDocument, Dictionary<Element, RevitLinkInstance> elements, XYZ offset, double highlightScale = 1.005)
        {
            Instance?.RegisterRevitElementServers(uiDocument, elements, offset, highlightScale);
        }

        public static void RemoveHighlights()
        {
            Instance?.UnregisterRevitElementServers(null, true);
        }

        public static void RemoveHighlights(UIDocument uiDocument)
        {
            Instance?.UnregisterRevitElementServers(uiDocument, true);
        }

        private void RegisterRevitElementServers(UIDocument uiDocument, Dictionary<Element, RevitLinkInstance> elements, XYZ offset, double highlightScale)
        {
            try
            {
                if (elements == null || elements.Count == 0)
                {
                    return;
                }

                ExternalService service = ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService);

                // If the service is not a MultiServerService, nothing is drawn and no error is
                // shown.
                if (service is MultiServerService multiServerService)
                {
                    // The currently active ids are kept and the new ids are appended, so earlier
                    // highlights stay visible.
                    IList<Guid> activeServerIds = multiServerService.GetActiveServerIds();

                    if (activeServerIds == null)
                    {
                        return;
                    }

                    foreach (KeyValuePair<Element, RevitLinkInstance> item in elements)
                    {
                        Element element = item.Key;
                        RevitLinkInstance host = item.Value;

                        if (element != null && element.IsValidObject)
                        {
                            if (host == null || host.IsValidObject)
                            {
                                // For an element in a linked model, the link's origin shifts the
                                // drawing. For example, a link origin of (10,0,0) with an offset
                                // of (0,0,1) draws at (10,0,1).
                                XYZ hostOffset = host?.GetTransform()?.Origin ?? XYZ.Zero;

                                var server = new RevitElementDrawingServer(uiDocument, element, hostOffset + offset, highlightScale);

                                service.AddServer(server);

                                _servers.Add(server);

                                activeServerIds.Add(server.GetServerId());
                            }
                        }
                    }

                    // Activates the servers once, after all of them have been added.
                    multiServerService.SetActiveServers(activeServerIds);

                    _documents.Add(uiDocument.Document);

                    // Redraws the views so the newly activated servers render.
                    uiDocument.UpdateAllOpenViews();
                }
            }
            catch (Exception e)
            {
                TaskDialogEx.ShowError("Error", e.Message, e.StackTrace);
            }
        }

        private void UnregisterRevitElementServers(UIDocument uiDocument, bool updateViews)
        {
            try
            {
                if (!(ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.DirectContext3DService) is MultiServerService multiServerService))
                {
                    return;
                }

                Document document = uiDocument?.Document;

                // Iterates the service's registered ids rather than _servers, so every registered
                // RevitElementDrawingServer that matches the document is removed, not just the
                // ones tracked here.
                foreach (Guid serverGuid in multiServerService.GetRegisteredServerIds())
                {
                    if (multiServerService.GetServer(serverGuid) is RevitElementDrawingServer revitElementDrawingServer)
                    {
                        // A null document means servers for every document are removed.
                        if (document == null || document.Equals(revitElementDrawingServer.Document))
                        {
                            multiServerService.RemoveServer(serverGuid);
                        }
                    }
                }

                if (document != null)
                {
                    // Keeps the local list in step with the servers just removed from the service.
                    _servers.RemoveAll(t => document.Equals(t.Document));

                    if (updateViews)
                    {
                        new UIDocument(document).UpdateAllOpenViews();
                    }

                    _documents.Remove(document);
                }
                else
                {
                    _servers.Clear();

                    if (updateViews)
                    {
                        // Refreshes every document that had highlights, because a global removal
                        // has no single document to update.
                        foreach (Document openDocument in _documents)
                        {
                            new UIDocument(openDocument).UpdateAllOpenViews();
                        }
                    }

                    _documents.Clear();
                }
            }
            catch (Exception e)
            {
                TaskDialogEx.ShowError("Error", e.Message, e.StackTrace);
            }
        }
    }
}
