/*
 * Pairs a board position with the time a flash on it started.
 */
using UnityEngine;

class ShowingGridFlash
{
    public Position pos;
    public float startTime;
}
