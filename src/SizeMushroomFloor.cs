/*
 * Serializable data pairing a distance with the maximum and minimum mushroom scales.
 */
using System;
using UnityEngine;

[Serializable]
public class SizeMushroomFloor
{
    public float
        distance;

    public Vector2
        scaleMushroomMax,
        scaleMushroomMin;
}
