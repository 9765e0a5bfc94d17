namespace Jet.Menus
{
	/// <summary>
	/// Base of the popups: a layer that belongs to no page and is shown over the current one by
	/// MenuRoot.ShowPopup / QueuePopup (by its layer name) and taken down by RemovePopup. While a
	/// popup is up only the top popup has focus; removed, it plays its out animation and goes.
	/// </summary>
	public class MenuLayerMessageBox : MenuLayer
	{
		public MenuLayerMessageBox()
		{
		}
	}
}
