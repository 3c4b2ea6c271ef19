using Java.Lang;

namespace PelreTo
{
	public partial class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
	{
	}
}
