[assembly: A.AssemblyInfoAttribute("d|0.0.0.0")]

namespace A
{
	internal class AssemblyInfoAttribute : System.Attribute
	{
		public AssemblyInfoAttribute(string str) {}
	}
}
