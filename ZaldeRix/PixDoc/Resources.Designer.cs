namespace ZaldeRix.PixDoc {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ZaldeRix.PixDoc.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The date and time format is not valid.
        /// </summary>
        internal static string IncorrectDateTimeFormat {
            get {
                return ResourceManager.GetString("IncorrectDateTimeFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The stream ID is not valid.
        /// </summary>
        internal static string IncorrectStreamID {
            get {
                return ResourceManager.GetString("IncorrectStreamID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The node to insert after was not found.
        /// </summary>
        internal static string InsertPositionNotFound {
            get {
                return ResourceManager.GetString("InsertPositionNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The arithmetic expression is not valid.
        /// </summary>
        internal static string InvalidExpression {
            get {
                return ResourceManager.GetString("InvalidExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The root file name contains characters that are not valid in a file name.
        /// </summary>
        internal static string InvalidRootFileName {
            get {
                return ResourceManager.GetString("InvalidRootFileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The tree cannot be deeper than {0} levels.
        /// </summary>
        internal static string MaxDepthLevelsNumberExceeded {
            get {
                return ResourceManager.GetString("MaxDepthLevelsNumberExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A node cannot be added to its own children list.
        /// </summary>
        internal static string NodeCanNotBeAddedToOwnChildrenList {
            get {
                return ResourceManager.GetString("NodeCanNotBeAddedToOwnChildrenList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An ancestor of a node cannot be added as its child.
        /// </summary>
        internal static string NodeCanNotBeRelativeForParent {
            get {
                return ResourceManager.GetString("NodeCanNotBeRelativeForParent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A node that already has a parent cannot be added.
        /// </summary>
        internal static string NodeWithParentCanNotBeAdded {
            get {
                return ResourceManager.GetString("NodeWithParentCanNotBeAdded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A scalar node cannot hold other nodes.
        /// </summary>
        internal static string ScalarNodesCanNotBeContainers {
            get {
                return ResourceManager.GetString("ScalarNodesCanNotBeContainers", resourceCulture);
            }
        }
    }
}
