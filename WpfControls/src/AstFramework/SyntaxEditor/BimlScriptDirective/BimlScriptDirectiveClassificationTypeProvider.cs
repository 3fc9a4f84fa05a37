using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows.Media;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using HighlightingStyle = ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation.HighlightingStyle;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.BimlScriptDirective {
	
	/// <summary>
	/// A base class that exposes <see cref="IClassificationType" /> values for BimlScriptDirective.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "14.2.611.0")]
	public class BimlScriptDirectiveClassificationTypeProvider : IBimlScriptDirectiveClassificationTypeProvider {
		
		// Declare private fields
		private IHighlightingStyleRegistry registryValue;
		private IClassificationType bimlScriptCommentValue;
		private IClassificationType bimlScriptDirectiveAttributeValue;
		private IClassificationType bimlScriptDirectiveBackgroundValue;
		private IClassificationType bimlScriptDirectiveEndDelimiterValue;
		private IClassificationType bimlScriptDirectiveOperatorValue;
		private IClassificationType bimlScriptDirectiveStartDelimiterValue;
		private IClassificationType bimlScriptDirectiveStringValue;
		private IClassificationType bimlScriptDirectiveTypeValue;
		
		/// <summary>
		/// Initializes a new instance of the BimlScriptDirectiveClassificationTypeProvider class.
		/// </summary>
		public BimlScriptDirectiveClassificationTypeProvider() : this(null) {}
		
		/// <summary>
		/// Initializes a new instance of the BimlScriptDirectiveClassificationTypeProvider class.
		/// </summary>
		/// <param name="targetRegistry">An <see cref="IHighlightingStyleRegistry" /> to which properties should be updated.</param>
		public BimlScriptDirectiveClassificationTypeProvider(IHighlightingStyleRegistry targetRegistry) {
			if (targetRegistry != null)
				this.registryValue = targetRegistry;
			else
				this.registryValue = AmbientHighlightingStyleRegistry.Instance;
		}
		
		/// <summary>
		/// Gets the classification type for the "BimlScriptComment" highlighting style.
		/// </summary>
		public IClassificationType BimlScriptComment {
			get {
				if (this.bimlScriptCommentValue == null) {
		            string id = "BimlScriptComment";
		            this.bimlScriptCommentValue = this.registryValue.GetClassificationType(id);
		            if (this.bimlScriptCommentValue == null) {
						this.bimlScriptCommentValue = new ClassificationType(id, "BimlScriptComment");
		                this.registryValue.Register(this.bimlScriptCommentValue, new HighlightingStyle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 128, 0)), null, default(System.Nullable<bool>), default(System.Nullable<bool>), HighlightingStyleLineStyle.Default, default(System.Nullable<bool>)));
					}
				}
				return this.bimlScriptCommentValue;
			}
		}
		
		/// <summary>
		/// Gets the classification type for the "BimlScriptDirectiveAttribute" highlighting style.
		/// </summary>
		public IClassificationType BimlScriptDirectiveAttribute {
			get {
				if (this.bimlScriptDirectiveAttributeValue == null) {
		            string id = "BimlScriptDirectiveAttribute";
		            this.bimlScriptDirectiveAttributeValue = this.registryValue.GetClassificationType(id);
		            if (this.bimlScriptDirectiveAttributeValue == null) {
						this.bimlScriptDirectiveAttributeValue = new ClassificationType(id, "BimlScriptDirectiveAttribute");
		                this.registryValue.Register(this.bimlScriptDirectiveAttributeValue, new HighlightingStyle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 0, 0)), new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 249, 228, 198)), default(System.Nullable<bool>), default(System.Nullable<bool>), HighlightingStyleLineStyle.Default, default(System.Nullable<bool>)));
					}
				}
				return this.bimlScriptDirectiveAttributeValue;
			}
		}
		
		/// <summary>
		/// Gets the classification type for the "BimlScriptDirectiveBackground" highlighting style.
		/// </summary>
		public IClassificationType BimlScriptDirectiveBackground {
			get {
				if (this.bimlScriptDirectiveBackgroundValue == null) {
		            string id = "BimlScriptDirectiveBackground";
		            this.bimlScriptDirectiveBackgroundValue = this.registryValue.GetClassificationType(id);
		            if (this.bimlScriptDirectiveBackgroundValue == null) {
						this.bimlScriptDirectiveBackgroundValue = new ClassificationType(id, "BimlScriptDirectiveBackground");
		                this.registryValue.Register(this.bimlScriptDirectiveBackgroundValue, new HighlightingStyle(null, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 249, 228, 198)), default(System.Nullable<bool>), default(System.Nullable<bool>), HighlightingStyleLineStyle.Default, default(System.Nullable<bool>)));
					}
				}
				return this.bimlScriptDirectiveBackgroundValue;
			}
		}
		
		/// <summary>
		/// Gets the classification type for the "BimlScriptDirectiveEndDelimiter" highlighting style.
		/// </summary>
		public IClassificationType BimlScriptDirectiveEndDelimiter {
			get {
				if (this.bimlScriptDirectiveEndDelimiterValue == null) {
		            string id = "BimlScriptDirectiveEndDelimiter";
		            this.bimlScriptDirectiveEndDelimiterValue = this.registryValue.GetClassificationType(id);
		            if (this.bimlScriptDirectiveEndDelimiterValue == null) {
						this.bimlScriptDirectiveEndDelimiterValue = new ClassificationType(id, "BimlScriptDirectiveEndDelimiter");
		                this.registryValue.Register(this.bimlScriptDirectiveEndDelimiterValue, new HighlightingStyle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0)), new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 238, 98)), new System.Nullable<bool>(true), default(System.Nullable<bool>), HighlightingStyleLineStyle.Default, default(System.Nullable<bool>)));
					}
				}
				return this.bimlScriptDirectiveEndDelimiterValue;
			}
		}
		
		/// <summary>
		/// Gets the classification type for the "BimlScriptDirectiveOperator" highlighting style.
		/// </summary>
		public IClassificationType BimlScriptDirectiveOperator {
			get {
				if (this.bimlScriptDirectiveOperatorValue == null) {
		            string id = "BimlScriptDirectiveOperator";
		            this.bimlScriptDirectiveOperatorValue = this.registryValue.GetClassificationType(id);
		            if (this.bimlScriptDirectiveOperatorValue == null) {
						this.bimlScriptDirectiveOperatorValue = new ClassificationType(id, "BimlScriptDirectiveOperator");
		                this.registryValue.Register(this.bimlScriptDirectiveOperatorValue, new HighlightingStyle(null, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 249, 228, 198)), default(System.Nullable<bool>), default(System.Nullable<bool>), HighlightingStyleLineStyle.Default, default(System.Nullable<bool>)));
					}
				}
				return this.bimlScriptDirectiveOperatorValue;
			}
		}
		
		/// <summary>
		/// Gets the classification type for the "BimlScriptDirectiveStartDelimiter" highlighting style.
		/// </summary>
		public IClassificationType BimlScriptDirectiveStartDelimiter {
			get {
				if (this.bimlScriptDirectiveStartDelimiterValue == null) {
		            string id = "BimlScriptDirectiveStartDelimiter";
		            this.bimlScriptDirectiveStartDelimiterValue = this.registryValue.GetClassificationType(id);
		            if (this.bimlScriptDirectiveStartDelimiterValue == null) {
						this.bimlScriptDirectiveStartDelimiterValue = new ClassificationType(id, "BimlScriptDirectiveStartDelimiter");
		                this.registryValue.Register(this.bimlScriptDirectiveStartDelimiterValue, new HighlightingStyle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0)), new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 238, 98)), new System.Nullable<bool>(true), default(System.Nullable<bool>), HighlightingStyleLineStyle.Default, default(System.Nullable<bool>)));
					}
				}
				return this.bimlScriptDirectiveStartDelimiterValue;
			}
		}
		
		/// <summary>
		/// Gets the classification type for the "BimlScriptDirectiveString" highlighting style.
		/// </summary>
		public IClassificationType BimlScriptDirectiveString {
			get {
				if (this.bimlScriptDirectiveStringValue == null) {
		            string id = "BimlScriptDirectiveString";
		            this.bimlScriptDirectiveStringValue = this.registryValue.GetClassificationType(id);
		            if (this.bimlScriptDirectiveStringValue == null) {
						this.bimlScriptDirectiveStringValue = new ClassificationType(id, "BimlScriptDirectiveString");
		                this.registryValue.Register(this.bimlScriptDirectiveStringValue, new HighlightingStyle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 128, 0, 0)), new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 249, 228, 198)), default(System.Nullable<bool>), default(System.Nullable<bool>), HighlightingStyleLineStyle.Default, default(System.Nullable<bool>)));
					}
				}
				return this.bimlScriptDirectiveStringValue;
			}
		}
		
		/// <summary>
		/// Gets the classification type for the "BimlScriptDirectiveType" highlighting style.
		/// </summary>
		public IClassificationType BimlScriptDirectiveType {
			get {
				if (this.bimlScriptDirectiveTypeValue == null) {
		            string id = "BimlScriptDirectiveType";
		            this.bimlScriptDirectiveTypeValue = this.registryValue.GetClassificationType(id);
		            if (this.bimlScriptDirectiveTypeValue == null) {
						this.bimlScriptDirectiveTypeValue = new ClassificationType(id, "BimlScriptDirectiveType");
		                this.registryValue.Register(this.bimlScriptDirectiveTypeValue, new HighlightingStyle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 255)), new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 249, 228, 198)), new System.Nullable<bool>(true), default(System.Nullable<bool>), HighlightingStyleLineStyle.Default, default(System.Nullable<bool>)));
					}
				}
				return this.bimlScriptDirectiveTypeValue;
			}
		}
		
		/// <summary>
		/// Gets the UI highlighting style registry.
		/// </summary>
		public IHighlightingStyleRegistry Registry {
			get {
				return this.registryValue;
			}
		}
		
        /// <summary>
        /// Registers all classification types and their default <see cref="IHighlightingStyle" />.
        /// </summary>
        /// <returns>
        /// The known <see cref="ClassificationType" /> instances as an <see cref="IEnumerable{T}" />.
        /// </returns>
        public System.Collections.Generic.IEnumerable<IClassificationType> RegisterAll() {
            return new IClassificationType[] {
                    this.BimlScriptComment,
                    this.BimlScriptDirectiveAttribute,
                    this.BimlScriptDirectiveBackground,
                    this.BimlScriptDirectiveEndDelimiter,
                    this.BimlScriptDirectiveOperator,
                    this.BimlScriptDirectiveStartDelimiter,
                    this.BimlScriptDirectiveString,
                    this.BimlScriptDirectiveType};
        }
    }
}
