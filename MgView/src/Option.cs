/*
 * Stores per-user settings for a print queue name, a paper size name and dimensions, an
 * orientation and an output color through the .NET application settings system, reached through
 * the single Default instance. Each property reads and writes the base indexer under its own key
 * and casts the stored object to its declared type.
 */
namespace MgView {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class Option : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once when the class is first used and wrapped with Synchronized; Default hands
        /// this same wrapped object to every caller.
        /// </summary>
        private static Option defaultInstance = ((Option)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Option())));
        
        public static Option Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// User-scoped, so each user keeps their own value once Save is called on this instance; an
        /// empty string is the value before anything is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PrintQueueName {
            get {
                return ((string)(this["PrintQueueName"]));
            }
            set {
                this["PrintQueueName"] = value;
            }
        }

        /// <summary>
        /// When no value is stored, the default text Unknown is converted to the enum member of
        /// that name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Unknown")]
        public global::System.Printing.PageMediaSizeName PageMediaSizeName {
            get {
                return ((global::System.Printing.PageMediaSizeName)(this["PageMediaSizeName"]));
            }
            set {
                this["PageMediaSizeName"] = value;
            }
        }

        /// <summary>
        /// Width and height start at 0 and hold a size only after one is stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double PageMediaSizeWidth {
            get {
                return ((double)(this["PageMediaSizeWidth"]));
            }
            set {
                this["PageMediaSizeWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double PageMediaSizeHeight {
            get {
                return ((double)(this["PageMediaSizeHeight"]));
            }
            set {
                this["PageMediaSizeHeight"] = value;
            }
        }
        
        /// <summary>
        /// Orientation and OutputColor also start from the text Unknown, converted to the enum
        /// member of that name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Unknown")]
        public global::System.Printing.PageOrientation PageOrientation {
            get {
                return ((global::System.Printing.PageOrientation)(this["PageOrientation"]));
            }
            set {
                this["PageOrientation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Unknown")]
        public global::System.Printing.OutputColor OutputColor {
            get {
                return ((global::System.Printing.OutputColor)(this["OutputColor"]));
            }
            set {
                this["OutputColor"] = value;
            }
        }
    }
}
