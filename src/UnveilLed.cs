/*
 * Serializable data holder whose only field is an integer, blink_interval.
 */
using System;
using UnityEngine;

[Serializable]
public class UnveilLed
{
  public int blink_interval;
}
