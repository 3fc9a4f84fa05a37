using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using Newtonsoft.Json;
using Ixvatro.BimlStudio.ViewModels;
using Ixvatro.BimlStudio.ViewModels.Documentation;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.BimlStudio.AttachedProperties;
using Ixvatro.BimlStudio.Views;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;
using Ixvatro.Windows.Controls.Naming;
using Ixvatro.WebComponentHost.Server;
using Ixvatro.WebComponentHost.Server.Wrappers;

namespace Ixvatro.BimlStudio.Managers
{
    /// <summary>
    /// Process-wide registry of open browser editors. It pushes model changes to them as script
    /// calls and applies edits made in them back to the model.
    /// </summary>
    public class WebComponentSyncManager
    {
        private static readonly object _syncRoot = new object();
        private static WebComponentSyncManager _webComponentSyncManager;
        private List<BimlObjectEditorWebComponent> _editors;
        private bool _isEventListenerInitialized;

        private WebComponentSyncManager()
        {
            _editors = new List<BimlObjectEditorWebComponent>();
        }

        /// <summary>
        /// Double-checked lock. The outer null test skips the lock once the instance exists, and
        /// the inner test stops two racing threads from each creating one.
        /// </summary>
        public static WebComponentSyncManager GetInstance()
        {
            if (_webComponentSyncManager == null)
            {
                lock (_syncRoot)
                {
                    if (_webComponentSyncManager == null)
                    {
                        _webComponentSyncManager = new WebComponentSyncManager();
                    }
                }
            }
            return _webComponentSyncManager;
        }

        /// <summary>
        /// Registers the editor and subscribes its browser to the editor's submit events. The
        /// model-wide change listeners are attached only on the first call, so each model change is
        /// handled once however many editors exist.
        /// </summary>
        public void SetupWebComponent(IBrowserHost browserHost, IWebBrowserUserInterfaceViewModel viewModel, AstNode rootNode, string name, string component)
        {
            _editors.Add(new BimlObjectEditorWebComponent
                             {
                                 Host = (WpfBrowserHost) browserHost,
                                 RootNode = rootNode,
                                 Component = component,
                                 Name = name,
                                 ViewModel = viewModel,
                             });

            browserHost.LoadingStateChanged += LoadingStateChanged;
            new JavascriptEventHandler2(browserHost, "GlobalEnvironment.eventHandler", "EditorSubmitCollectionAdd", SubmitCollectionModelAdd);
            new JavascriptEventHandler2(browserHost, "GlobalEnvironment.eventHandler", "EditorSubmitCollectionRemove", SubmitCollectionModelRemove);
            new JavascriptEventHandler2(browserHost, "GlobalEnvironment.eventHandler", "EditorSubmitModelChange", SubmitModelChange);
            new JavascriptEventHandler2(browserHost, "GlobalEnvironment.eventHandler", "EditorSubmitFocusChange", FocusChange);
            new JavascriptEventHandler2(browserHost, "GlobalEnvironment.eventHandler", "EditorSubmitChildAdd", SubmitChildAdd);
            new JavascriptEventHandler2(browserHost, "GlobalEnvironment.eventHandler", "EditorSubmitChildRemove", SubmitChildRemove);

            if (!_isEventListenerInitialized)
            {
                _isEventListenerInitialized = true;

                VulcanNotifyPropertyChanged.AnySingletonPropertyChanged += OnItemPropertyChanged;
                VulcanNotifyPropertyChanged.AnyCollectionPropertyChanged += OnItemCollectionPropertyChanged;
            }
        }

        /// <summary>
        /// Only forgets the editor. Handlers attached to its browser in SetupWebComponent stay
        /// attached.
        /// </summary>
        public void RemoveWebComponent(IWebBrowserUserInterfaceViewModel viewModel)
        {
            var item = _editors.FirstOrDefault(x => x.ViewModel == viewModel);

            if (item != null)
            {
                _editors.Remove(item);
            }
        }

        /// <summary>
        /// A property whose new value is a node, or that is cleared from a node to null, is sent as
        /// a child set. Every other change is sent as a plain value change.
        /// </summary>
        private void OnItemPropertyChanged(object sender, VulcanPropertyChangedEventArgs e)
        {
            AstNode node = sender as AstNode;

            if (node != null)
            {
                AstNode newAstNode = e.NewValue as AstNode;

                if (newAstNode != null)
                {
                    OnSetChild(node, e.PropertyName, newAstNode);
                    return;
                }

                if (e.NewValue == null && e.OldValue is AstNode)
                {
                    OnSetChild(node, e.PropertyName, null);
                    return;
                }

                OnPropertyChanged(node, e.PropertyName, e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// Each removed item reports the same OldStartingIndex, so removing several items asks the
        /// editor to remove that index once per item. Removals are sent before additions.
        /// </summary>
        private void OnItemCollectionPropertyChanged(object sender, VulcanCollectionPropertyChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    OnCollectionModelRemoved(sender as AstNode, e.PropertyName, e.OldStartingIndex);
                }
            }
            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    OnCollectionModelAdded(sender as AstNode, e.PropertyName, newItem as AstNode);
                }
            }
        }

        /// <summary>
        /// Fires on every load finishing, including reloads. It resends the initial data and marks
        /// the editor initialized, so change pushes are only sent after this point.
        /// </summary>
        private void LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            if (!e.IsLoading)
            {
                WpfBrowserHost browser = (WpfBrowserHost) sender;

#if DEBUG
                browser.ShowDevTools();
#endif

                var editor = _editors.FirstOrDefault(x => x.Host == browser);

                if (editor != null)
                {
                    editor.ViewModel.SetupWebBrowserInitialData(browser);
                    editor.IsInitialized = true;
                    return;
                }
                // A browser that finishes loading without a registered editor is treated as an
                // error.
                throw new Exception("Could not find a matching browser.");
            }
        }

        /// <summary>
        /// Walks a path such as ".Columns[2].DataType" by reflection from baseNode. A leading '.'
        /// is skipped. "Name[i]" picks the i-th node of a collection property, and '.' steps into a
        /// property. A null or blank expression returns baseNode unchanged.
        /// </summary>
        private object ApplyExpression(object baseNode, string expression)
        {
            object temp = baseNode;

            if (!String.IsNullOrWhiteSpace(expression))
            {
                bool isIndexing = false;
                string propertyName = null;
                int startIndex = 0;
                int i = 0;

                if (expression.Length > 0 && expression[0] == '.')
                {
                    i = 1;
                    startIndex = 1;
                }

                for (; i < expression.Length; i++)
                {
                    char c = expression[i];
                    if (isIndexing)
                    {
                        if (c == ']')
                        {
                            string indexerString = expression.Substring(startIndex, i - startIndex);

                            isIndexing = false;

                            // Consumes the '.' after ']' so the next segment starts cleanly, as in
                            // "[2].DataType".
                            if (expression.Length > i + 1 && expression[i + 1] == '.')
                            {
                                i++;
                            }

                            startIndex = i + 1;

                            int indexer;

                            // The indexer must be a plain integer. Anything else throws.
                            if (!Int32.TryParse(indexerString, out indexer))
                            {
                                throw new Exception("Malformed expression '" + expression + "' contains indexer: '" + indexerString + "' which cannot be converted to an integer.");
                            }

                            IEnumerable<AstNode> collectionNode = temp.GetType().GetProperty(propertyName).GetValue(temp) as IEnumerable<AstNode>;

                            if (collectionNode != null)
                            {
                                // An out-of-range index throws rather than returning null. A
                                // negative index is not caught here and fails in ElementAt.
                                if (collectionNode.Count() > indexer)
                                {
                                    temp = collectionNode.ElementAt(indexer);
                                    propertyName = null;
                                }
                                else
                                {
                                    throw new Exception("Collection '" + propertyName + "' does not contain a node at position " + indexer + ".");
                                }
                            }
                            else
                            {
                                throw new Exception("Unable to retrieve collection.");
                            }
                        }
                    }
                    else if (c == '.')
                    {
                        string nextPropertyName = expression.Substring(startIndex, i - startIndex);
                        startIndex = i + 1;
                        temp = temp.GetType().GetProperty(nextPropertyName).GetValue(temp);
                    }
                    else if (c == '[')
                    {
                        propertyName = expression.Substring(startIndex, i - startIndex);
                        startIndex = i + 1;
                        isIndexing = true;
                    }
                }
                // Resolves a trailing property segment that has no following '.' or '['.
                if (startIndex < expression.Length)
                {
                    string nextPropertyName = expression.Substring(startIndex, expression.Length - startIndex);
                    temp = temp.GetType().GetProperty(nextPropertyName).GetValue(temp);
                }
            }

            return temp;
        }

        /// <summary>
        /// An editor is affected only when its root is an ancestor of the changed node and its page
        /// has finished loading.
        /// </summary>
        private IEnumerable<BimlObjectEditorWebComponent> GetEditorsAffectedByChangeEvent(IFrameworkItem changedNode)
        {
            return _editors.Where(x => changedNode.IsDirectAncestor(x.RootNode) && x.IsInitialized);
        }

        /// <summary>
        /// Describes a node as its nearest referenceable ancestor (type name plus scoped name) and
        /// a path from it. For example, the third column under a table gives Expression
        /// ".Columns[2]". A referenceable node itself gives no expression.
        /// </summary>
        private NodePath GetNodePath(IFrameworkItem node)
        {
            NodePath nodePath = new NodePath();

            StringBuilder expression = new StringBuilder();

            IFrameworkItem originalNode = node;
            IReferenceableItem parentReferenceableNode = node as IReferenceableItem;
            try
            {
                while (parentReferenceableNode == null && originalNode != null)
                {
                    // The index is added only when the mapped property holds a collection that
                    // contains the node. A property holding the node directly contributes just
                    // ".Name".
                    Type nodeType = originalNode.ParentItem.GetType();
                    if (originalNode.XmlMapping.PropertyName != null)
                    {
                        object collVal = nodeType.GetProperty(originalNode.XmlMapping.PropertyName).GetValue(originalNode.ParentItem);
                        if (collVal != originalNode)
                        {
                            IEnumerable<AstNode> nodeList = collVal as IEnumerable<AstNode>;
                            if (nodeList != null)
                            {
                                int index = nodeList.ToList().IndexOf(originalNode as AstNode);
                                if (index != -1)
                                {
                                    expression.Insert(0, "[" + index + "]");
                                }
                            }
                        }
                        expression.Insert(0, "." + originalNode.XmlMapping.PropertyName);
                    }

                    originalNode = originalNode.ParentItem;
                    parentReferenceableNode = originalNode as IReferenceableItem;
                }
            }
            catch (Exception)
            {
            }

            if (parentReferenceableNode != null)
            {
                nodePath.TypeName = parentReferenceableNode.GetType().Name;
                nodePath.ScopedName = parentReferenceableNode.ScopedName;
            }

            if (expression.Length > 0)
            {
                nodePath.Expression = expression.ToString();
            }

            return nodePath;
        }

        /// <summary>
        /// A null node produces the script literal '' so the call argument stays well-formed.
        /// </summary>
        private string GetJsonParseScriptForNode(AstNode node)
        {
            if (node == null)
            {
                return "''";
            }

            // The JSON is wrapped in braces here, so GetJson is expected to return the object body
            // without them. It is escaped for a single-quoted script string.
            return
                "JSON.parse('{" +
                    Regex.Escape(node.GetJson(false, true, true, false, false)).Replace("\"", "\\\"").Replace("'", "\\'") +
                "}')";
        }

        private static string EscapeScriptString(string value)
        {
            if (value == null)
            {
                return value;
            }

            // Backslashes are escaped first. Otherwise the backslashes added for quotes and
            // newlines would be doubled.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Finds the referenceable item by type name and scoped name. When several share the scoped
        /// name, Guid decides between them. The event's expression is then applied. Returns null if
        /// nothing matches.
        /// </summary>
        private IFrameworkItem GetTargetNode(Assembly languageAssembly, ChangeEvent changeEvent)
        {
            if (changeEvent.Type != null && changeEvent.ScopedName != null)
            {
                Type itemType = languageAssembly.GetType(changeEvent.Type);

                if (itemType != null)
                {
                    IEnumerable<IReferenceableItem> itemList = AstEngineViewModel.GetInstance().AstRootNode.SymbolTable[itemType].Where(x => x.ScopedName == changeEvent.ScopedName);

                    if (itemList.Any())
                    {
                        if (itemList.Count() > 1)
                        {
                            itemList = itemList.Where(x => ((AstNode)x).Guid == changeEvent.Guid);
                        }

                        IReferenceableItem item = itemList.FirstOrDefault();

                        if (item != null)
                        {
                            return ApplyExpression(item, changeEvent.Expression) as IFrameworkItem;
                        }
                    }
                }
            }

            return null;
        }

        private T GetPropertyValue<T>(ChangeEvent changeEvent, IFrameworkItem targetNode)
        {
            if (targetNode != null)
            {
                return (T) targetNode.GetType().GetProperty(changeEvent.PropertyName).GetValue(targetNode);
            }

            return default(T);
        }

        private T GetPropertyValue<T>(Assembly languageAssembly, ChangeEvent changeEvent)
        {
            IFrameworkItem targetNode = GetTargetNode(languageAssembly, changeEvent);

            return GetPropertyValue<T>(changeEvent, targetNode);
        }

        private void SetPropertyValue(Assembly languageAssembly, ChangeEvent changeEvent)
        {
            SetPropertyValueWithReferenceLookupAndTypeConversion(languageAssembly, changeEvent, changeEvent.Value, true);
        }

        /// <summary>
        /// A property typed as a node is resolved through the symbol table from the event value,
        /// and a failed lookup sets null. Other types are converted from the value when convertType
        /// is set. Every failure, including a missing target, is silently ignored.
        /// </summary>
        private void SetPropertyValueWithReferenceLookupAndTypeConversion(Assembly languageAssembly, ChangeEvent changeEvent, object value, bool convertType)
        {
            try
            {
                IFrameworkItem targetNode = GetTargetNode(languageAssembly, changeEvent);

                Type nodeType = targetNode.GetType();

                if (nodeType != null)
                {
                    PropertyInfo propertyInfo = nodeType.GetProperty(changeEvent.PropertyName);

                    if (propertyInfo != null)
                    {
                        Type propertyType = propertyInfo.PropertyType;
                        if (propertyType.IsSubclassOf(typeof(AstNode)))
                        {
                            try
                            {
                                value = AstEngineViewModel.GetInstance().AstRootNode.SymbolTable[propertyType, changeEvent.Value];
                            }
                            catch (Exception)
                            {
                                value = null;
                            }
                        }
                        else if (convertType)
                        {
                            value = TypeDescriptor.GetConverter(propertyType).ConvertFrom(value);
                        }


                        propertyInfo.SetValue(targetNode, value);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void SetPropertyValue(IFrameworkItem targetNode, string propertyName, AstNode value)
        {
            try
            {
                if (targetNode != null)
                {
                    PropertyInfo propertyInfo = targetNode.GetType().GetProperty(propertyName);

                    if (propertyInfo != null)
                    {
                        propertyInfo.SetValue(targetNode, value);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void SubmitCollectionModelAdd(object sender, string data)
        {
            ChangeEvent changeEvent = JsonConvert.DeserializeObject<ChangeEvent>(data);

            if (changeEvent != null)
            {
                // The model is changed on the UI thread, because the script callbacks can arrive
                // on other threads.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Assembly languageAssembly = typeof (AstNode).Assembly;
                    IFrameworkItem targetNode = GetTargetNode(languageAssembly, changeEvent);
                    IList collection = GetPropertyValue<IList>(changeEvent, targetNode);
                    if (collection != null)
                    {
                        try
                        {
                            AstNode newNode = (AstNode)AstNode.Instantiate(languageAssembly.GetType(changeEvent.ValueType), targetNode);
                            AstNamedNode namedNode = newNode as AstNamedNode;
                            if (namedNode != null)
                            {
                                // New named nodes get a generated name before being added to the
                                // collection.
                                namedNode.Name = NameGenerator.Generate(namedNode, 1);
                            }
                            collection.Add(newNode);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }));
            }
        }

        private void SubmitCollectionModelRemove(object sender, string data)
        {
            Assembly bimlAssembly = typeof(AstNode).Assembly;
            ChangeEvent changeEvent = JsonConvert.DeserializeObject<ChangeEvent>(data);

            // The value is the index to remove. A blank or non-numeric value ignores the event.
            if (changeEvent != null && !String.IsNullOrWhiteSpace(changeEvent.Value))
            {
                int index;
                if (Int32.TryParse(changeEvent.Value, out index))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                                         {
                                                                             IList collection = GetPropertyValue<IList>(bimlAssembly, changeEvent);
                                                                             if (collection != null)
                                                                             {
                                                                                 collection.RemoveAt(index);
                                                                             }
                                                                         }));
                }
            }
        }

        private void SubmitModelChange(object sender, string data)
        {
            ChangeEvent changeEvent = JsonConvert.DeserializeObject<ChangeEvent>(data);
            if (changeEvent != null)
            {
                Assembly bimlAssembly = typeof (AstNode).Assembly;
                SetPropertyValue(bimlAssembly, changeEvent);
            }
        }

        /// <summary>
        /// Unlike the collection handlers, this runs without dispatching to the UI thread.
        /// </summary>
        private void SubmitChildAdd(object sender, string data)
        {
            ChangeEvent changeEvent = JsonConvert.DeserializeObject<ChangeEvent>(data);
            if (changeEvent != null)
            {
                Assembly languageAssembly = typeof (AstNode).Assembly;
                IFrameworkItem targetNode = GetTargetNode(languageAssembly, changeEvent);
                if (targetNode != null)
                {
                    AstNode newNode = (AstNode)AstNode.Instantiate(languageAssembly.GetType(changeEvent.ValueType), targetNode);
                    AstNamedNode namedNode = newNode as AstNamedNode;
                    if (namedNode != null)
                    {
                        namedNode.Name = NameGenerator.Generate(namedNode, 1);
                    }
                    SetPropertyValue(targetNode, changeEvent.PropertyName, newNode);
                }
            }
        }

        private void SubmitChildRemove(object sender, string data)
        {
            ChangeEvent changeEvent = JsonConvert.DeserializeObject<ChangeEvent>(data);
            if (changeEvent != null)
            {
                Assembly languageAssembly = typeof(AstNode).Assembly;
                // Passing a null value with conversion off clears the property. For node-typed
                // properties, the value is taken from the symbol lookup on the event's own value.
                SetPropertyValueWithReferenceLookupAndTypeConversion(languageAssembly, changeEvent, null, false);
            }
        }

        /// <summary>
        /// Moves the selection in the document window showing this editor's root to the node named
        /// by the event.
        /// </summary>
        private void FocusChange(object sender, string data)
        {
            IBrowserHost browserHost = sender as IBrowserHost;
            if (browserHost != null)
            {
                BimlObjectEditorWebComponent webComponent = _editors.FirstOrDefault(i => i.Host == browserHost);
                if (webComponent != null)
                {
                    ChangeEvent changeEvent = JsonConvert.DeserializeObject<ChangeEvent>(data);
                    if (changeEvent != null)
                    {
                        var oldViewModel = webComponent.RootNode.PropertyChangeNotificationTarget as AstNodeViewModel;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                                                             {
                                                                                 Window1 mainWindow = Application.Current.MainWindow as Window1;
                                                                                 if (mainWindow != null)
                                                                                 {
                                                                                     Assembly assembly = typeof(AstNode).Assembly;
                                                                                     changeEvent.Type = changeEvent.Type;
                                                                                     var newViewModel = GetTargetNode(assembly, changeEvent)?.PropertyChangeNotificationTarget as AstNodeViewModel;
                                                                                     DocumentWindow docWindow = mainWindow.DockSite.ContainerFromDocumentItem(oldViewModel);
                                                                                     if (docWindow != null && newViewModel != null)
                                                                                     {
                                                                                         DockingWindowAttachedProperties.GetEditor(docWindow).SelectedViewModels = new ReadOnlyCollection<AstNodeViewModel>(new[] { newViewModel }.ToList());
                                                                                     }
                                                                                 }
                                                                             }));
                    }
                }
            }
        }

        private void OnCollectionModelAdded(AstNode astParentNode, string collectionName, AstNode astChildNode)
        {
            if (astParentNode != null)
            {
                NodePath astParentNodePath = GetNodePath(astParentNode);

                foreach (BimlObjectEditorWebComponent editor in GetEditorsAffectedByChangeEvent(astParentNode))
                {
                    editor.Host.ExecuteScriptAsync(
                        String.Format("GlobalEnvironment.onCollectionModelAdded('{0}', '{1}', '{2}', '{3}', '{4}', {5});",
                        astParentNode.Guid, EscapeScriptString(astParentNodePath.ScopedName), EscapeScriptString(astParentNodePath.TypeName), EscapeScriptString(astParentNodePath.Expression), EscapeScriptString(collectionName), GetJsonParseScriptForNode(astChildNode)));
                }
            }
        }

        private void OnCollectionModelRemoved(AstNode astParentNode, string collectionName, int index)
        {
            if (astParentNode != null)
            {
                NodePath astParentNodePath = GetNodePath(astParentNode);

                foreach (BimlObjectEditorWebComponent editor in GetEditorsAffectedByChangeEvent(astParentNode))
                {
                    editor.Host.ExecuteScriptAsync(
                        String.Format("GlobalEnvironment.onCollectionModelRemoved('{0}', '{1}', '{2}', '{3}', '{4}', '{5}');",
                        astParentNode.Guid, EscapeScriptString(astParentNodePath.ScopedName), EscapeScriptString(astParentNodePath.TypeName), EscapeScriptString(astParentNodePath.Expression), EscapeScriptString(collectionName), index));
                }
            }
        }

        private void OnSetChild(AstNode astNode, string propertyName, AstNode astChildNode)
        {
            if (astNode != null)
            {
                // These properties reflect tree structure rather than editable content, so they
                // are not pushed.
                if (!new List<string>{"ScopeBoundary", "ParentItem"}.Contains(propertyName))
                {
                    NodePath astNodePath = GetNodePath(astNode);

                    foreach (BimlObjectEditorWebComponent editor in GetEditorsAffectedByChangeEvent(astNode))
                    {
                        editor.Host.ExecuteScriptAsync(
                            String.Format("GlobalEnvironment.onSetChild('{0}', '{1}', '{2}', '{3}', '{4}', {5});",
                            astNode.Guid, EscapeScriptString(astNodePath.ScopedName), EscapeScriptString(astNodePath.TypeName), EscapeScriptString(astNodePath.Expression), EscapeScriptString(propertyName), GetJsonParseScriptForNode(astChildNode)));
                    }
                }
            }
        }

        private void OnPropertyChanged(AstNode astNode, string propertyName, object oldValue, object newValue)
        {
            if (astNode != null)
            {
                // These are derived values and are not sent to editors.
                if (!new List<string>{"BimlFile", "ReferenceCount", "ErrorCount"}.Contains(propertyName))
                {
                    NodePath astNodePath = GetNodePath(astNode);

                    foreach (BimlObjectEditorWebComponent editor in GetEditorsAffectedByChangeEvent(astNode))
                    {
                        editor.Host.ExecuteScriptAsync(
                            String.Format("GlobalEnvironment.onPropertyChanged('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}');",
                            astNode.Guid, EscapeScriptString(astNodePath.ScopedName), EscapeScriptString(astNodePath.TypeName), EscapeScriptString(astNodePath.Expression), EscapeScriptString(propertyName),
                            oldValue == null ? "null" : EscapeScriptString(oldValue.ToString()), newValue == null ? "null" : EscapeScriptString(newValue.ToString())));
                    }
                }
            }
        }

        /// <summary>
        /// The indexes sent are always 0 and 1 whatever the actual move was.
        /// </summary>
        private void OnCollectionOrderChanged(AstNamedNode astParentNode, string collectionName, AstNamedNode astChildNode)
        {
            if (astParentNode != null)
            {
                NodePath astParentNodePath = GetNodePath(astParentNode);

                int originalIndex = 0;
                int newIndex = 1;

                foreach (BimlObjectEditorWebComponent editor in GetEditorsAffectedByChangeEvent(astParentNode))
                {
                    editor.Host.ExecuteScriptAsync(
                        String.Format("GlobalEnvironment.onCollectionOrderChanged('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}');",
                        astParentNode.Guid, EscapeScriptString(astParentNodePath.ScopedName), EscapeScriptString(astParentNodePath.TypeName), EscapeScriptString(astParentNodePath.Expression), EscapeScriptString(collectionName), originalIndex, newIndex));
                }
            }
        }

        private void OnCollectionReset(AstNamedNode astParentNode, string collectionName)
        {
            if (astParentNode != null)
            {
                NodePath astParentNodePath = GetNodePath(astParentNode);

                foreach (BimlObjectEditorWebComponent editor in GetEditorsAffectedByChangeEvent(astParentNode))
                {
                    editor.Host.ExecuteScriptAsync(
                        String.Format("GlobalEnvironment.onCollectionReseet('{0}', '{1}', '{2}', '{3}', '{4}');",
                        astParentNode.Guid, EscapeScriptString(astParentNodePath.ScopedName), EscapeScriptString(astParentNodePath.TypeName), EscapeScriptString(astParentNodePath.Expression), EscapeScriptString(collectionName)));
                }
            }
        }

        /// <summary>
        /// Notifies every registered editor, including ones still loading.
        /// </summary>
        private void OnFocusChanged()
        {
            foreach (BimlObjectEditorWebComponent editor in _editors)
            {
                editor.Host.ExecuteScriptAsync("GlobalEnvironment.onFocusChanged();");
            }
        }
    }
}
