/*
 * Static helpers for randomness and curves. They provide an in-place array shuffle, a Catmull-Rom
 * generator that turns control points into a dense point sequence, sampling of such a sequence at
 * a fractional index, and a smoothstep easing curve.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Utils {

    //Fisher-Yates shuffle
    public static void Shuffle <T>(T[] array) {
        // Each element swaps with a random index at or below its own, including itself, which
        // randomises the order in place.
        for (int i = 0; i < array.Length; i++) {
            int r = UnityEngine.Random.Range (0, i + 1);
            T swap = array[i];
            array[i] = array[r];
            array[r] = swap;
        }
    }

	// A Tranform-friendly wrapper around NewCatmullRom
	// Warning: will produce garbage
	public static IEnumerable<Vector3> NewCatmullRom(Transform[] nodes, int slices, bool loop)
	{
		return NewCatmullRom<Transform>(nodes, TransformDotPosition, slices, loop);
	}
	
	#region helper functions to support GC-free versions of NewCatmullRom
	
	private static Vector3 Identity(Vector3 v) { return v; }
	
	private static Vector3 TransformDotPosition(Transform t) { return t.position; }
	
	public static IEnumerable<Vector3> NewCatmullRom(Vector3[] points, int slices, bool loop)
	{
		return NewCatmullRom<Vector3>(points, Identity, slices, loop);
	}
	#endregion
	
	/// <summary>
	/// Needs at least two nodes, or it yields nothing. It first yields node 0, then for each
	/// segment it yields slices + 1 points at parameters 1/(slices+1) through 1, so each segment
	/// ends exactly on its end node. With loop set, current wraps back to 0 and the while condition
	/// stays true, so the caller decides when to stop enumerating.
	/// </summary>
	private static IEnumerable<Vector3> NewCatmullRom<T>(IList nodes, ToVector3<T> toVector3, int slices, bool loop)
	{
		if(nodes.Count >= 2)
		{
			yield return toVector3((T)nodes[0]);
			
			int last = nodes.Count -1;
			int current = 0;
			
			while(loop || current < last)
			{
				if(loop && current > last)
				{
					current = 0;
				}
				
				// Without looping, the first and last nodes stand in for the missing outer control
				// points.
				int previous = current == 0 ? (loop ? last : current) : current - 1;
				int start = current;
				int end = current == last ? (loop ? 0 : current) : current + 1;
				int next = end == last ? (loop ? 0 : end) : end + 1;
				
				int stepCount = slices + 1;
				
				int step = 1;
				while(step <= stepCount)
				{
					yield return CatmullRom(toVector3((T)nodes[previous]), toVector3((T)nodes[start]), toVector3((T)nodes[end]), toVector3((T)nodes[next]), step, stepCount);
					step++;
				}
				
				
				
				current ++;
			}
		}
	}
	
	/// <summary>
	/// Uniform Catmull-Rom with tension 0.5. At t = 0 the weights are (0, 1, 0, 0) and at t = 1
	/// they are (0, 0, 1, 0), so the curve passes through start and end.
	/// </summary>
	private static Vector3 CatmullRom(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float elapsedTime, float duration)
	{
		// References used:
		// p.266 GemsV1
		//
		// tension is often set to 0.5
		// You can say that the default tension is 0.5 - 
		// p.131 James Van Verth - Essential Mathematics..
		float percentComplete = elapsedTime/duration;
		float percentCompleteSquared = percentComplete * percentComplete;
		float percentCompleteCubed = percentCompleteSquared * percentComplete;
		
		return previous * (   -0.5f  * percentCompleteCubed + 
		                             percentCompleteSquared - 0.5f * percentComplete) +
		                    start * (    1.5f * percentCompleteCubed + 
		         -2.5f * percentCompleteSquared + 1.0f) +
		                      end * (  -1.5f * percentCompleteCubed + 
		                   2.0f * percentCompleteSquared + 0.5f             * percentComplete) +
		                     next * (    0.5f * percentCompleteCubed - 
		                                 0.5f * percentCompleteSquared);
	}
	
	public delegate Vector3 ToVector3<T>(T v);
	
	
	/// <summary>
	/// For t = 2.3 it blends 30% from nodes[2] toward nodes[3]. t must stay below Count − 1, or
	/// index + 1 falls outside the list.
	/// </summary>
	public static Vector3 LerpPath (List<Vector3> nodes, float t) {
		int index = Mathf.FloorToInt (t);
		float h = t - Mathf.Floor (t);
        return Vector3.Lerp (nodes[index], nodes[index + 1], h);
	}
	
    public delegate float Function (float a, float b, float c, float d);
    /// <summary>
    /// Maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends.
    /// </summary>
    public static float Smoothstep (float t) {
        return (3f * t * t) - ( 2f * t * t * t );
    }
}
