/*
 * Follows one touch point. The constructor records the start position, update appends each new
 * position to a history capped at numFramesToTrack entries, and the query methods reduce either
 * the average step across that history or the offset from the start into a direction. The
 * prominent variants snap to a single axis as -1, 0 or 1. The decimal variants scale the vector so
 * its absolute components sum to one. Each returns zero while movement stays under its threshold.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TorroNor
{
	// Helper class to allow us to track a single touch point in a plane, which is updated over time

	public class PlanarTracker
	{
		public string id;
		
		private int numFramesToTrack;
		private Vector2 startPos;
		private Vector2 currentPos;
		/// <summary>
		/// Oldest entry first. It is seeded with startPos, so a new tracker already holds one
		/// entry.
		/// </summary>
		private	Queue<Vector2> previousPos;

		public float stationaryPositionThreshold = 5.0f; // Pixels required to move in any axis to be considered moving
		public float stationaryVelocityThreshold = 1.0f; // Pixels required to move in any axis to be considered moving
		
		public PlanarTracker(string id, Vector2 startPos, int numFramesToTrack)
		{
			this.id = id;
			this.startPos = startPos;
			this.numFramesToTrack = numFramesToTrack; // How many frames of data to keep track of
			this.previousPos = new Queue<Vector2>(numFramesToTrack);
			this.previousPos.Enqueue(startPos);
				
		}
		
		/// <summary>
		/// When the history is full, the oldest entry is dropped before the new one is added, so
		/// the count never exceeds numFramesToTrack.
		/// </summary>
		public void update(Vector2 currentPos)
		{
			// Update current position
			this.currentPos = currentPos;
			
			// Update the history
			if (this.previousPos.Count == this.numFramesToTrack)
			{
				this.previousPos.Dequeue();
			}
			
			this.previousPos.Enqueue(currentPos);
		}
		
		/// <summary>
		/// Sums the differences between consecutive history entries and divides by how many there
		/// are. For example, history (10,10), (12,10), (16,10) gives steps (2,0) and (4,0), so the
		/// result is (6,0)/2 = (3,0).
		/// </summary>
		public Vector2 getAverageVelocity()
		{
			Vector2 velocitySum = Vector2.zero;
		
			Vector2 lastPos = previousPos.Peek(); // The first entry adds a zero step
			foreach( Vector2 pos in previousPos  )
			{
				velocitySum = velocitySum + (pos - lastPos);
				lastPos = pos;
			}
			
			return previousPos.Count > 1 ? velocitySum / (previousPos.Count-1) : velocitySum; // Number of differences is one less than the number of entries; none before the first update
		}
		
		public Vector2 getDistanceFromStart()
		{
			return currentPos - startPos;
		}
		
		// ** Important note:  Y values for screen are mirrored in regard to Unity XZ plane.   +Y up in Unity becomes +X direction on screen
		//                 																     -Y move is + X on screen
		//                                     																 -X move is -Y on screen
		//                     																     +X move is -Y on screen
		
		
		public Vector2 getMostProminantVelocityDirection() // Threshold of how much movement is required before reporting back, every frame
		{
			return calculateMostProminantDirection( getAverageVelocity(), this.stationaryVelocityThreshold);
		}
		
		public Vector2 getMostProminantPositionDirection() // Threshold of how much movement is required before reporting back, every frame
		{
			return calculateMostProminantDirection( getDistanceFromStart(), this.stationaryPositionThreshold);
		}
		
		
		/// <summary>
		/// Example: (8,-3) with threshold 5 passes because |8| exceeds 5, and x dominates, so the
		/// result is (1,0). When the magnitudes are equal, the y branch is taken.
		/// </summary>
		private static Vector2 calculateMostProminantDirection(Vector2 direction, float threshold)
		{
			
			if ( Mathf.Abs(direction.x) <= threshold && Mathf.Abs(direction.y) <= threshold) // Not enough movement
			{
				return Vector2.zero;
			}	
			
			// Flatten the vector to just -1, 0 or 1 in the most important axis [to allow us to match up to API that only allows -1,0,1 clamped movement
			
			if ( Mathf.Abs(direction.x) > Mathf.Abs(direction.y) )
			{
				direction.y = 0;
				direction.x = direction.x / Mathf.Abs(direction.x);
			}
			else
			{
				direction.x = 0;
				direction.y = direction.y / Mathf.Abs(direction.y); 
			}
			
			return direction;
		}
		
		
		
		public Vector2 getDecimalVelocityDirection() // Threshold of how much movement is required before reporting back, every frame
		{
			return calculateDecimalDirection( getAverageVelocity(), this.stationaryVelocityThreshold);
		}
		
		public Vector2 getDecimalPositionDirection() // Threshold of how much movement is required before reporting back, every frame
		{
			return calculateDecimalDirection( getDistanceFromStart(), this.stationaryPositionThreshold);
		}
		
		
		/// <summary>
		/// Example: (6,-2) with threshold 5 has an absolute sum of 8, which passes, so the result
		/// is (0.75,-0.25).
		/// </summary>
		private static Vector2 calculateDecimalDirection(Vector2 direction, float threshold)
		{
			float absValue= Mathf.Abs(direction.x) + Mathf.Abs(direction.y);
			
			if ( absValue < threshold) // Not enough movement
			{
				return Vector2.zero;
			}
			
			// Flatten direction vector to have a norm of one. [a decimal value representing the direction of motion]
			
			return direction  / absValue;  
		}
		
		
	}
}
