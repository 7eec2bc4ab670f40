using System.Windows.Controls;

namespace GardaTra.Controls
{
	/// <summary>
	/// Row button of the parameter bridges list; its images are not shipped, so it shows its
	/// Content like a plain button.
	/// </summary>
	public class DualImageButton : Button
	{
	}
}
