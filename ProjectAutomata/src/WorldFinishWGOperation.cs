using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/World Finish")]
	public class WorldFinishWGOperation : WGOperation
	{
        const int MAX_SLOPE = 1;
		
		public override WGResult Execute(WGBlackboard blackboard)
		{
            // Heights are edited in place on the array the world hands out, so the later tile
            // update sees the smoothed values.
            var heightData = world.height.GetHeightData();
			
            // Slopes are fixed before the borders, so the copied border rows take the already
            // smoothed heights.
            FixHeightData(heightData);
            FixBorders(heightData);
			
			// force updating all tiles
			ManagerBehaviour<World>.instance.UpdateAllTiles(WorldUpdateMask.ALL_NOVISUALS, true);
			
			return WGResult.Success();
		}

	    /// <summary>
	    /// Rapidly changing height data is not supported by rise so we need to smooth out the height values
	    /// </summary>
	    private static void FixHeightData(byte[] heightData) 
	    {
	        // NOTE: Smoothing out "too high" is not very intuitive since we're mostly concerned about too low
            //       because rise doesn't seem to support more than one level of fall
            //       So if don't turning out any high changes >1 then we could end up with landmass pillars
            //       that we have to smooth down instead, which seems wrong somehow but is better than nothing

	        bool changed;
	        // Repeats full passes until one makes no change, since fixing one pair can break a
	        // pair already visited.
	        do
	        {
	            changed = false;
	            // double for loops like this are faster than iterating over linq'ed output of 2d arrays which are also slow here
	            for (var y = 1; y < World.Size - 1; y++) 
	            {
	                // The outer ring is skipped so every dir4 neighbour index stays inside the
	                // array; FixBorders sets that ring afterwards.
	                for (var x = 1; x < World.Size - 1; x++) 
	                {
	                    var index = TileEdge.GetIndex(x, y);
	                    for (var i = 0; i < Tile.dir4.Length; i++) 
	                    {
	                        var neighborIndex = index + Tile.dir4[i];
	                        if (heightData[neighborIndex] + MAX_SLOPE < heightData[index]) 
	                        {
	                            // High tiles are cut down to neighbour + 1; low ones lift the
	                            // neighbour instead, e.g. heights 5 and 2 become 5 and 4.
	                            if (heightData[index] > 6) 
	                            {
	                                heightData[index] = (byte) (heightData[neighborIndex] + MAX_SLOPE);
	                            }
	                            else // lift from below instead
	                            {
	                                // Lifting never goes below zero here, because the tile is more
	                                // than MAX_SLOPE above the neighbour.
	                                heightData[neighborIndex] = (byte) (heightData[index] - MAX_SLOPE);
	                            }
	                            changed = true;
	                        }
	                    }
	                }
	            }

	            // redo if changes were done since lifting one direction may cause issues in another direction
	        } while (changed);
	    }

        /// <summary>
        /// Since rise smoothes the borders themselves we need to try and plan for this
        /// so that we let rise deal with them and make it natural looking
        /// </summary>
	    private void FixBorders(byte[] heightData) 
	    {
	        var size = world.size + 1;
	        // Height data is (size)x(size) with size = world.size + 1, so last is the start of the
	        // final row.
	        var last = (size-1) * size;
	        for (var i = 0; i < size; i++) 
	        {
                // Each outer row copies the row next to it, giving a flat edge.
                heightData[i] = heightData[i + size];
                heightData[i + last] = heightData[i + last - size];
	            
	        }
	        for (var i = 0; i < size; i++) 
	        {
                // Then each outer column copies its inner column; this runs after the rows so the
                // corners take the row values too.
                heightData[i * size] = heightData[i * size + 1];
                heightData[(i * size) + size - 1] = heightData[(i * size) + size - 2];
	        }
        }
	}
}
