/*
 * Holds a key VPot's values: turning direction, position and the value text shown as title.
 */
namespace DisplayController.Button
{
	public record Button_VPot_StateItem
	{
		public bool isCW { get; set; }
		public float PositionPercent { get; set; }
		public string ValueText { get; set; }
	}
}
