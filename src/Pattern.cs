/*
 * Serializable data: an array of positions and a maxChampiHauteur value.
 */
using System;
using UnityEngine;

[Serializable]
public class Pattern
{
    public Vector3[]
        pattern;

    public float
        maxChampiHauteur;
}
