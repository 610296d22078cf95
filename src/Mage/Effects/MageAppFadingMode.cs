/*
 * Four serializable fading modes: In 0, InContinued 1, Out 2, OutContinued 3.
 */
using System;

namespace Mage.Effects
{
	[Serializable]
	public enum MageAppFadingMode
	{
		In,
		InContinued,
		Out,
		OutContinued
	}
}
