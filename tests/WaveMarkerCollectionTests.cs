/*
 * Tests that a marker collection keeps its markers sorted by position, moves a marker when its
 * Position changes, and stops following one once it is removed. It also tests that each insertion
 * and removal reports its index through the events.
 */
using System;
using System.Collections;
using Xunit;

namespace EditVoicepack.Tests
{
	public class WaveMarkerCollectionTests
	{
		static uint[] Positions(WaveMarkerCollection markers)
		{
			uint[] positions = new uint[markers.Count];
			for (int i = 0; i < markers.Count; i++)
				positions[i] = markers[i].Position;
			return positions;
		}

		[Fact]
		public void MarkersStayInPositionOrderWithTheirEvents()
		{
			WaveMarkerCollection markers = new WaveMarkerCollection();
			ArrayList events = new ArrayList();
			markers.MarkerAdded += delegate(object sender, EventArgs e) { events.Add("added " + ((CollectionAlteredEventArgs)e).WaveMarker.Name + " at " + ((CollectionAlteredEventArgs)e).Index); };
			markers.MarkerRemoved += delegate(object sender, EventArgs e) { events.Add("removed " + ((CollectionAlteredEventArgs)e).WaveMarker.Name + " at " + ((CollectionAlteredEventArgs)e).Index); };
			WaveMarker b = new WaveMarker(100, "b");
			WaveMarker a = new WaveMarker(0, "a");

			markers.Add(b);
			// Marker a, at position 0, is inserted ahead of b, so its event reports index 0.
			markers.Add(a);
			markers.Add(new WaveMarker(2000, "c"));
			Assert.Equal(new uint[] { 0, 100, 2000 }, Positions(markers));

			// Changing Position re-sorts the collection without raising added or removed events.
			a.Position = 3000;
			Assert.Equal(new uint[] { 100, 2000, 3000 }, Positions(markers));
			Assert.Equal(2, markers.IndexOf(a));

			markers.Remove(b);
			// Once removed, a marker no longer affects the order when its position changes.
			b.Position = 5000;
			Assert.Equal(new uint[] { 2000, 3000 }, Positions(markers));
			Assert.Equal(new string[] { "added b at 0", "added a at 0", "added c at 2", "removed b at 0" }, (string[])events.ToArray(typeof(string)));
		}
	}
}
