/*
 * Keeps the fader buttons that share settings in step; ItemChanged is the callback an item gets.
 */
namespace DisplayController.Button
{
	public class Button_Fader_Synchronizer
	{
		public delegate void ItemChanged(Button_Fader_SynchronizerItem item);
	}
}
