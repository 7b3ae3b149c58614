/*
 * Each pair of neighbouring points forms one Hermite segment. RecalcTangents rebuilds both the
 * tangents and the cumulative arc-length table, which InterpolateConstantSpeed searches to turn a
 * fraction of the length into a segment and a local position. With autoCalc off, RecalcTangents
 * must be called after the last AddPoint and before interpolating.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spline through its points: Catmull-Rom tangents on a cubic Hermite curve, with an arc-length
/// table for constant speed.
/// </summary>
public class SimpleSpline
{
	private const int SAMPLES = 16;

	public bool autoCalc = true;

	private readonly List<Vector3> _points = new List<Vector3>();
	private readonly List<Vector3> _tangents = new List<Vector3>();
	private readonly List<float> _lengths = new List<float>();
	private float _totalLength;

	public void Clear()
	{
		_points.Clear();
		_tangents.Clear();
		_lengths.Clear();
		_totalLength = 0;
	}

	public void AddPoint(Vector3 point)
	{
		_points.Add(point);
		if (autoCalc)
			RecalcTangents();
	}

	public void RecalcTangents()
	{
		_tangents.Clear();
		int n = _points.Count;
		for (int i = 0; i < n; i++)
		{
			Vector3 prev = _points[i > 0 ? i - 1 : i];
			Vector3 next = _points[i < n - 1 ? i + 1 : i];
			// Inner points take half the chord between their neighbours, and end points take the
			// difference to their one neighbour; for (0,0,0), (2,0,0), (4,0,0) every tangent is
			// (2,0,0).
			_tangents.Add((next - prev) * (i > 0 && i < n - 1 ? 0.5f : 1f));
		}
		_lengths.Clear();
		_totalLength = 0;
		for (int seg = 0; seg < n - 1; seg++)
		{
			Vector3 last = _points[seg];
			// Each segment adds SAMPLES cumulative chord lengths, so _lengths holds SAMPLES*(n-1)
			// entries.
			for (int j = 1; j <= SAMPLES; j++)
			{
				Vector3 p = Interpolate(seg, (float)j / SAMPLES);
				_totalLength += Vector3.Distance(last, p);
				_lengths.Add(_totalLength);
				last = p;
			}
		}
	}

	public float GetTotalLength()
	{
		return _totalLength;
	}

	public Vector3 InterpolateConstantSpeed(float t)
	{
		if (_points.Count == 0)
			return Vector3.zero;
		if (_points.Count == 1 || _lengths.Count == 0)
			return _points[0];
		float dist = Mathf.Clamp01(t) * _totalLength;
		int i = 0;
		while (i < _lengths.Count - 1 && _lengths[i] < dist)
			i++;
		float before = i > 0 ? _lengths[i - 1] : 0;
		float part = _lengths[i] > before ? (dist - before) / (_lengths[i] - before) : 0;
		// Entry i lies in segment i/SAMPLES: i = 17 with part 0.5 gives segment 1 at s = 1.5/16.
		return Interpolate(i / SAMPLES, (i % SAMPLES + part) / SAMPLES);
	}

	private Vector3 Interpolate(int seg, float s)
	{
		float s2 = s * s, s3 = s2 * s;
		return _points[seg] * (2 * s3 - 3 * s2 + 1) + _tangents[seg] * (s3 - 2 * s2 + s)
			+ _points[seg + 1] * (-2 * s3 + 3 * s2) + _tangents[seg + 1] * (s3 - s2);
	}
}
