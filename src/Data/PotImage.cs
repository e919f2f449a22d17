/*
 * Holds a pot mode and position together with the file numbers that belong to them.
 */
using Midi;
using SkiaSharp;
using System.Collections.Generic;

namespace DisplayController.Data
{
	class PotImage
	{
		public MCUVPot.eMode Mode;
		public int Position;
		public List<int> FileNumbers = new();

		public PotImage(MCUVPot.eMode mode, int position, List<int> filenumbers)
		{
			this.Mode = mode;
			this.Position = position;
			// Copies each number into this instance's own list, so later changes to the caller's
			// list don't reach it; a null list throws here.
			foreach (var num in filenumbers)
			{
				this.FileNumbers.Add(num);
			}
		}
	}
}
