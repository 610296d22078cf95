/*
 * Drives per-character animated values of a generic type T from a start value to an end value over
 * time. InitTimes calls InitValues, which finds, for each character, the nearest earlier sequence
 * of the same type that covers it. InitValues then builds start and end values, optionally
 * relative to that earlier sequence's value and with seeded random offsets, and shortens the
 * earlier sequence's per-character window so it stops where this one starts. PostInitTimes fixes
 * the final time, and Apply writes eased values into mCurrentValues for characters inside their
 * window. The float and Vector3 subclasses supply the arithmetic, and the pivoted variant also
 * stores a pivot point per character.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Linq;

namespace I2.SmartEdge
{
	public abstract class SE_AnimSequenceType<T> : SE_AnimSequence
	{
		/// <summary>
		/// UpdatePreviousPerElement refills this on every InitValues call. Because it is static
		/// inside a generic class, each T has its own array, so float and Vector3 sequences never
		/// read each other's entries.
		/// </summary>
		[NonSerialized]
		[XmlIgnore]
		public static SE_AnimSequence[] mPreviousSequences = new SE_AnimSequence[0];

		public T _From;
		/// <summary>
		/// Maximum random offset for each character. HasRandom decides whether any offset is
		/// applied at all.
		/// </summary>
		public T _FromRandom;

		public T     _To;
		public T     _ToRandom;

		[NonSerialized]
		[XmlIgnore]
		public T[]       mValues_From;
		[NonSerialized]
		[XmlIgnore]
		public T[]       mValues_To;
		[NonSerialized]
		[XmlIgnore]
		public T[]       mCurrentValues;

		/// <summary>
		/// Set by PostInitTimes. A negative mTotalTime passes through unchanged, which leaves
		/// IsPlaying with no end time; otherwise it is the latest per-character end time.
		/// </summary>
		[NonSerialized]
		[XmlIgnore]
		public float    mFinalTime;

		/// <summary>
		/// Starts as mTotalTime for every character. A later sequence of the same type shortens it
		/// at handoff, and Apply stops updating the character after it.
		/// </summary>
		[NonSerialized]
		[XmlIgnore]
		public float[]  mPerCharacter_TotalTime;
		[NonSerialized]
		[XmlIgnore]
		public float[]  mPerCharacter_Delay;

		protected SE_AnimSequenceType () {}

		public override bool IsPlaying( SE_Animation anim ) { return _Enabled && anim.mTime >= mDelay && (mFinalTime<0 || anim.mTime <= mFinalTime); }

		public override void InitTimes( SmartEdge se, SE_Animation anim, int sequenceIndex, int nElements )
		{
			base.InitTimes( se, anim, sequenceIndex, nElements );
			// We need the Totaltime to be init before calling InitValues
			InitValues( se, anim, sequenceIndex, nElements );
		}
		
		public override void PostInitTimes( SmartEdge se, SE_Animation anim, int sequenceIndex, int nElements )
		{
			if (mTotalTime < 0)
				mFinalTime = mTotalTime;
			else
				mFinalTime = mPerCharacter_TotalTime.DefaultIfEmpty(mTotalTime).Max();
		}

		public abstract bool HasRandom( T maxRandom );
		public abstract T GetRandom( T maxRandom, int iElement );

		public abstract T Add( T a, T b );
		/// <summary>
		/// Both offsets are added to their ends before blending. The base GetValue passes
		/// default(T) for both offsets.
		/// </summary>
		public abstract T Lerp( T from, T fromOffset, T to, T toOffset, float progress );
		public abstract T GetDefaultValue();


		public override void InitValues( SmartEdge se, SE_Animation anim, int sequenceIndex, int nElements )
		{
			// A negative count reuses the size from the previous init, so a real count must have
			// been passed at least once before.
			if (nElements < 0) 
				nElements = mValues_From.Length;

			// Must run before the loops below. It makes mPreviousSequences hold at least
			// mElementRangeEnd entries, and the loops only index it below that bound.
			UpdatePreviousPerElement (anim, sequenceIndex, ref mPreviousSequences, GetType());

			mValues_From 			   = new T[nElements];
			mValues_To   			   = new T[nElements];
			mCurrentValues 			   = new T[nElements];
			mPerCharacter_TotalTime    = new float[nElements];
			mPerCharacter_Delay   	   = new float[nElements];
			for (int i=0; i<nElements; i++) {
				mPerCharacter_TotalTime [i]  = mTotalTime;
				mPerCharacter_Delay     [i]  = 0;
			}

			var defaultValue = GetDefaultValue();

			bool hasRandomFrom = HasRandom(_FromRandom); 
			bool hasRandomTo   = HasRandom(_ToRandom);

			// Load From
			for (int i=0; i<nElements; i++) 
			{
				// Start from the previous sequence value 
				if (_AnimBlend_From == SE_AnimSequence.eAnimBlendMode.Explicit || i >= mElementRangeEnd || mPreviousSequences[i] == null) {
					mValues_From[i] = _From; 
				} else 
				{
					// Relative start: the earlier sequence's value at this sequence's mDelay plus
					// _From. The default value is passed as that call's original, so Vector3 axes
					// it does not apply start from zero.
					mValues_From[i] = Add (((SE_AnimSequenceType<T>)mPreviousSequences[i]).GetValue(mDelay, se, anim, i, defaultValue), _From);
				}
				
				// Add Random
				if (hasRandomFrom) {
					// The seed is GetRandomSeed(anim) plus the element index, and the To offsets
					// below use the same seed.
					T rnd = GetRandom(_FromRandom, GetRandomSeed(anim) + i);
					mValues_From[i] = Add(mValues_From[i], rnd);
				}

				// Set the previous sequence to stop animating after the transition is done
				if (i < mElementRangeEnd && mPreviousSequences[i] != null) 
				{
					var previousSeq = ((SE_AnimSequenceType<T>)mPreviousSequences[i]);
					// Handoff: the earlier sequence stops for this character when this one starts.
					// For example, with mDelay 1, mElementDelay 0.1, a range start of 2 and i = 5,
					// the handoff time is 1 + 0.1 × 3 = 1.3.
					previousSeq.mPerCharacter_TotalTime[i] = mDelay + ((i > mElementRangeStart) ? mElementDelay * (i - mElementRangeStart) : 0);
					mPerCharacter_Delay[i] = previousSeq.mPerCharacter_TotalTime[i];
				}
			}
			
			// Load To
			for (int i=0; i<nElements; i++) 
			{
				// Relative end adds _To to the start value, including its random offset. For
				// example, a start of 5 and a _To of 3 give an end of 8.
				mValues_To[i] = (_AnimBlend_To == SE_AnimSequence.eAnimBlendMode.Explicit) ? _To : Add(mValues_From[i], _To);

				if (hasRandomTo) {
					T rnd = GetRandom(_ToRandom, GetRandomSeed(anim) + i);
					mValues_To[i] = Add(mValues_To[i], rnd);
				}
			}

			// Current values begin at the start values, so characters that Apply skips still hold
			// a defined value.
			System.Array.Copy (mValues_From, 0, mCurrentValues, 0, nElements);
		}

		// For each element in this sequence's range, find the closest earlier sequence
		// of the same type that also covers that element
		public void UpdatePreviousPerElement( SE_Animation anim, int index, ref SE_AnimSequence[] previousSequences, Type sequenceType )
		{
			// The array only grows, never shrinks. Entries past mElementRangeEnd keep stale
			// references, but InitValues never reads them.
			if (previousSequences.Length < mElementRangeEnd)
				previousSequences = new SE_AnimSequence[mElementRangeEnd];
			
			for (int i=0; i<mElementRangeStart; ++i) 
				previousSequences[i] = null;
			
			for (int i=mElementRangeStart; i<mElementRangeEnd; ++i)
			{
				previousSequences[i] = null;
				// Scans backwards, so the closest earlier sequence wins. For example, at index 3,
				// if sequences 0 and 2 both match, sequence 2 is chosen.
				for (int a=index-1; a>=0; --a) 
				{
					var seq = anim._Sequences[a];
					// The runtime types must be exactly equal, so a sequence of a subclass does
					// not count as a match.
					if (seq!=null && seq.GetType()==sequenceType && seq.mElementRangeStart <= i && i < seq.mElementRangeEnd) 
					{
						previousSequences[i] = seq;
						break;
					}
				}
			}
		}
		
		public virtual T GetValue( float time, SmartEdge se, SE_Animation anim, int elementID, T original)
		{
			// Both offsets are zero, and original is ignored in this base version.
			T elementDelta=default(T);
			
			float time01 = GetProgress(time, se, anim, elementID);
			
			time01 = _EasingCurve.Evaluate(time01);
			
			return Lerp(mValues_From[elementID], elementDelta, mValues_To[elementID], elementDelta, time01);
		}

		public override void Apply( SmartEdge se, SE_Animation anim, int sequenceIndex )
		{
			// Nothing is updated once the animation time passes mTotalTime, whatever the
			// per-character windows say.
			if (anim.mTime <= mTotalTime) 
			{
				for (int i = mElementRangeStart; i < mElementRangeEnd; ++i) 
				{
					// Don't update if the sequence was overtaken by the one in the next range or if it still didn't start (if there is Random delay)
					if (anim.mTime <= mPerCharacter_TotalTime [i] && anim.mTime >= mPerCharacter_Delay [i]) 
					{
						// Each character is updated only between its handoff delay and its own end
						// time.
						mCurrentValues [i] = GetValue (anim.mTime, se, anim, i, mCurrentValues[i]);
					}
				}
			}
		}
	}

	public abstract class SE_AnimSequenceFloat : SE_AnimSequenceType<float>
	{
		protected SE_AnimSequenceFloat () {}

		public override float Add (float a, float b) 	{ return a + b; }

		public override float Lerp (float from, float fromOffset, float to, 
									float toOffset, float progress) 	{
			// Example: from 2, to 10 and progress 0.25 give 2 + 8 × 0.25 = 4.
			return from + fromOffset + ((to + toOffset - from - fromOffset) * progress);
		}

		public override float GetDefaultValue () { return 0; }

		/// <summary>
		/// Values within ±0.001 count as no random.
		/// </summary>
		public override bool  HasRandom (float maxRandom) 				{ return maxRandom < -0.001f || maxRandom > 0.001f; }
		/// <summary>
		/// Maps DRandom.Get01's result u through 2u − 1. If u lies in 0..1, the offset lies in
		/// −maxRandom..maxRandom; for example, u = 0.75 gives 0.5 × maxRandom.
		/// </summary>
		public override float GetRandom (float maxRandom, int iElement) { return maxRandom * (DRandom.Get01(iElement) * 2 - 1); }
	}

	public abstract class SE_AnimSequenceVector3 : SE_AnimSequenceType<Vector3>
	{
		public bool 		  _UseAxisEasingCurves 	= false;
		public bool 		  _ApplyX             	= true;
		public bool 		  _ApplyY             	= true;
		public bool 		  _ApplyZ             	= true;

		public AnimationCurve _EasingCurveY = new AnimationCurve (	new Keyframe(0f,0f),
																   	new Keyframe(1f,1));
		public AnimationCurve _EasingCurveZ = new AnimationCurve (	new Keyframe(0f,0f), 
																	new Keyframe(1f,1));

		protected SE_AnimSequenceVector3 () {}

		public override Vector3 Add (Vector3 a, Vector3 b) 	{ return a + b; }

		public override Vector3 Lerp (Vector3 from, Vector3 fromOffset, Vector3 to, 
									 Vector3 toOffset, float progress) 
		{
			from += fromOffset;
			to += toOffset;
			return from + (to - from)*progress;
		}

		public override Vector3 GetDefaultValue () { return MathUtils.v3zero; }

		/// <summary>
		/// Compares squared length, so randomness needs a magnitude above about 0.0316.
		/// </summary>
		public override bool    HasRandom (Vector3 maxRandom) 			{ return maxRandom.sqrMagnitude > 0.001f; }
		public override Vector3 GetRandom (Vector3 maxRandom, int iElement) {
			MathUtils.tempV3.x = maxRandom.x * (DRandom.Get01(iElement) * 2 - 1);
			// The seeds are i, 14i and 30i; for element 2 they are 2, 28 and 58. Element 0 uses
			// seed 0 for all three axes.
			MathUtils.tempV3.y = maxRandom.y * (DRandom.Get01(iElement + 13 * iElement) * 2 - 1);
			MathUtils.tempV3.z = maxRandom.z * (DRandom.Get01(iElement + 29 * iElement) * 2 - 1);
			// Vector3 is a struct, so the caller receives a copy, but the shared tempV3 is
			// overwritten on each call.
			return MathUtils.tempV3;
		}
		
	
		public override Vector3 GetValue( float time, SmartEdge se, SE_Animation anim, int elementID, Vector3 original)
		{
			float time01 = GetProgress(time, se, anim, elementID);

			float t       = _EasingCurve.Evaluate(time01);
			// Y and Z can follow their own curves, while X always uses _EasingCurve.
			float tY      =  _UseAxisEasingCurves ? _EasingCurveY.Evaluate(time01) : t;
			float tZ      =  _UseAxisEasingCurves ? _EasingCurveZ.Evaluate(time01) : t;
			
			// Axes that are turned off keep the component passed in as original. The start and end
			// offsets are not used here.
			if (_ApplyX) original.x = (mValues_From[elementID].x) + (mValues_To[elementID].x - mValues_From[elementID].x)*t;
			if (_ApplyY) original.y = (mValues_From[elementID].y) + (mValues_To[elementID].y - mValues_From[elementID].y)*tY;
			if (_ApplyZ) original.z = (mValues_From[elementID].z) + (mValues_To[elementID].z - mValues_From[elementID].z)*tZ;
			
			return original;
		}
	}

	[Serializable]
	public class SE_AnimSequenceV3Pivoted : SE_AnimSequenceVector3 
	{
		public enum ePivotType
		{
			Relative_Letter,
			Relative_Word,
			Relative_Line,
			Relative_All,
			Explict
		}

		public ePivotType		_PivotType = ePivotType.Relative_Letter;
		public Vector3          _Pivot  = new Vector3(0.5f, 0.5f, 0);

		[NonSerialized]
		[XmlIgnore]
		public Vector3[]      	mValues_Pivot = new Vector3[0];
		
		public override void InitValues( SmartEdge se, SE_Animation anim, int sequenceIndex, int nElements )
		{
			base.InitValues(se, anim, sequenceIndex, nElements);

			
			Vector3 wordPivot = _Pivot;
			if (se != null && _PivotType == ePivotType.Relative_All) {
				// The pivot is placed inside the bounds of all characters, and z stays _Pivot.z.
				wordPivot.x = Mathf.Lerp(se.mAllCharactersMin.x, se.mAllCharactersMax.x, _Pivot.x);
				wordPivot.y = Mathf.Lerp(se.mAllCharactersMin.y, se.mAllCharactersMax.y, _Pivot.y);
			}
			
			mValues_Pivot     = new Vector3[nElements];
			for (int i=0; i<nElements; i++)
			{
				if ((se != null) && 
				    ((_PivotType == ePivotType.Relative_Letter) ||
				 (_PivotType == ePivotType.Relative_Word) ||
				 (_PivotType == ePivotType.Relative_Line)))
				{
					// Letter, Word and Line all use this character's own bounds. For example,
					// Min.x 10, Max.x 30 and pivot x 0.5 give 20; z stays 0.
					mValues_Pivot[i].x = Mathf.Lerp(se.mCharacters.Buffer[i].Min.x, se.mCharacters.Buffer[i].Max.x, _Pivot.x);
					mValues_Pivot[i].y = Mathf.Lerp(se.mCharacters.Buffer[i].Min.y, se.mCharacters.Buffer[i].Max.y, _Pivot.y);
				}
				else
				{
					// Used for Explict, or when se is null, in which case _Pivot is taken as-is
					// even for Relative_All.
					mValues_Pivot[i] = wordPivot;
				}
			}
		}
		
		
		public override void Apply( SmartEdge se, SE_Animation anim, int sequenceIndex )
		{
			base.Apply(se, anim, sequenceIndex);
			
			//--[ Relative Pivot ]----------------------------------------
			// Make sure there is enough space in mValues_Pivot
			if (mValues_Pivot.Length < se.mCharacters.Size)
			{
				int prevSize = mValues_Pivot.Length;
				Array.Resize( ref mValues_Pivot, se.mCharacters.Size);
				// New slots copy the last existing pivot. If the array was empty, they stay at the
				// zero vector.
				if (prevSize>0) for (int i = prevSize; i < se.mCharacters.Size; ++i) mValues_Pivot[i] = mValues_Pivot[i-1];
			}
		}
	}
}
