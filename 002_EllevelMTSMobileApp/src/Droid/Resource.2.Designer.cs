#pragma warning disable 1591

namespace Ellevel.MTS.MobileApp.Droid {
	
	
	/// <summary>
	///  Uygulamanız tarafından kullanılan tüm kaynakların bir dizinini içerir 
	///
	///  Bu sınıfın bir bölümünü Xamarin Designer tarafından üretilen kodla güncelleştirebilirsiniz.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		private Resource() {
		}
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
