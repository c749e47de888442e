/*
 * Lazily builds one shared task-pane manager bound to the add-in module's container and hands out
 * collection items keyed by a form type's full name, creating and registering an item the first
 * time a type is asked for. The static instance is made on the first GetInstance call, and its
 * FormsManager property is built on first access, caching the current add-in module through
 * Module. ShowTaskPane brings an item's pane forward. Dispose deletes all forms and drops the
 * manager and module so the next access rebuilds them. The Extensions class reaches non-public
 * instance members by name through reflection.
 */
namespace ObroVik.AddIns.Common {
    using ObroVik.MSO;
    using ObroVik.XL;
    using ObroVik.Extensions;
    using System;
    using System.Windows.Forms;
    using System.Reflection;

    public partial class XlTaskPanesManager {
        /// <summary>
        /// Created lazily by FormsManager and null again after a successful DisposeInternal.
        /// </summary>
        ObroVik.XL.OBDELIXExcelTaskPanesManager formsManager;

        #region Instance

        protected static XlTaskPanesManager instance;

        private OBDELIXAddinModule module;
        /// <summary>
        /// Reads the module's current instance only while the cached field is null, so after
        /// DisposeInternal clears it the next access picks up whatever instance is current then.
        /// </summary>
        private OBDELIXAddinModule Module
        {
            get
            {
                if (module == null)
                {
                    module = OBDELIXAddinModule.CurrentInstance;
                }
                return module;
            }
        }
        #endregion

        internal OBDELIXExcelTaskPanesManager FormsManager {
            get {
                // Without a module there is no container to build on, so callers get null and the
                // manager stays unbuilt.
                if (Module == null)
                    return null;
                if (formsManager == null) {
                    formsManager = new OBDELIXExcelTaskPanesManager(Module.GetContainer());
                    formsManager.SetOwner(Module);
                    formsManager.VisualStyle = OBDELIXExcelVisualStyle.Office2003;
                    // The initialize method is invoked only when the non-public ExcelHook property
                    // is still null, so it is skipped when a hook is already present.
                    if (formsManager.GetProperty("ExcelHook") == null)
                        formsManager.InvokeMethod("DoAddinInitialize", this, null);
                }
                return formsManager;
            }
        }

        private void DisposeInternal()
        {
            if (formsManager != null)
            {
                if (formsManager != null)
                {
                    try
                    {
                        // DeleteAllForms is a non-public instance method reached by reflection; if
                        // it or Dispose throws, the catch leaves both fields set, so a later
                        // Dispose tries again.
                        formsManager.GetType().InvokeMember("DeleteAllForms",
                                                        BindingFlags.InvokeMethod |
                                                        BindingFlags.Instance |
                                                        BindingFlags.NonPublic, null,
                                                        formsManager,
                                                        new object[] { });
                        formsManager.Dispose();
                        formsManager = null;
                        // Clearing module makes the next FormsManager access reread the current
                        // module.
                        module = null;
                    }
                    catch (Exception e)
                    {
                        //failed to delete forms
                        System.Diagnostics.Debug.WriteLine("Error! " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The static instance itself is kept, so GetInstance afterwards returns the same object,
        /// which rebuilds its manager on demand.
        /// </summary>
        public static void Dispose()
        {
            if (instance != null)
            {
                instance.DisposeInternal();
            }
        }

        internal static XlTaskPanesManager GetInstance() {
            if (instance == null)
                instance = new XlTaskPanesManager();
            return instance;
        }

        internal static void ShowTaskPane(ObroVik.XL.OBDELIXExcelTaskPanesCollectionItem item, bool visibility)
        {
            if (item != null)
            {
                var tp = (ObroVik.XL.OBDELIXExcelTaskPane)item.TaskPaneInstance;
                if (tp != null)
                {
                    // An existing pane is shown and activated only when it is not already active,
                    // whatever visibility is; passing false never hides a pane.
                    if (!tp.Active)
                    {
                        tp.Show();
                        tp.Activate();
                    }
                }
                else
                    if (visibility)
                    {
                        // A pane with no instance yet is created only when visibility is true, and
                        // Activate runs only if ShowTaskPane produced an instance.
                        item.ShowTaskPane();
                        if (item.TaskPaneInstance != null)
                            item.TaskPaneInstance.Activate();
                    }
            }
        }

        #region Private and Internal Methods
        private OBDELIXExcelTaskPanesCollectionItem GetItemInternal(Type formType, Action<OBDELIXExcelTaskPanesCollectionItem> InitItem)
        {
            try
            {
                OBDELIXExcelTaskPanesCollectionItem item = null;
                // Reading FormsManager here also fills the module field that the Add call below
                // uses; with no module, FormsManager is null, the loop throws and the catch
                // returns null.
                foreach (OBDELIXExcelTaskPanesCollectionItem it in FormsManager.Items)
                {
                    // The first item whose class name equals the type's full name wins, so asking
                    // twice for the same form type returns the same item.
                    if (it.TaskPaneClassName == formType.FullName)
                    {
                        item = it;
                        break;
                    }
                }
                if (item == null)
                {
                    item = FormsManager.Items.Add(new OBDELIXExcelTaskPanesCollectionItem(this.module.GetContainer()));
                    // The class name goes into a non-public field, which later lookups match
                    // against.
                    item.SetField("taskPaneClassName", formType.FullName);

                    // InitItem runs only for a newly created item, so in the two-call case above
                    // it runs once.
                    if(InitItem != null)
                        InitItem(item);
                }
                return item;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
            return null;
        }

        public static OBDELIXExcelTaskPanesCollectionItem GetItem(Type formType, Action<OBDELIXExcelTaskPanesCollectionItem> InitItem)
        {
            try
            {
                // Exceptions from GetInstance or the lookup are written to debug output and turned
                // into null.
                return GetInstance().GetItemInternal(formType, InitItem);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
            return null;
        }
        #endregion

    }


    internal static class Extensions
    {
        public static void SetField(this object obj, string fieldName, object value)
        {
            // With these flags GetField finds only non-public instance fields of the runtime type;
            // when none matches it returns null and the chained call throws
            // NullReferenceException.
            obj.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(obj, value);
        }

        public static object GetField(this object obj, string fieldName)
        {
            return obj.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
        }

        public static object GetProperty(this object obj, string propertyName)
        {
            return obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj, null);
        }

        public static void SetProperty(this object obj, string propertyName, object value)
        {
            obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(obj, value, null);
        }

        public static object InvokeMethod(this object obj, string methodName, params object[] args)
        {
            // Matching is by name and argument types among non-public instance methods, and a
            // method that is not found raises MissingMethodException.
            return obj.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null, obj, args);
        }
    }
}
