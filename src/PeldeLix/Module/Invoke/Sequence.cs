using System.Collections;
using System.Collections.Generic;
using System;
using PeldeLix.Tools.Unity;

/// <summary>
///  Can be used to call sequential methodes
/// </summary>
namespace PeldeLix.Module.Invoke
{
	/// <summary>
	/// A Coroutine wrapper.
	/// </summary>
    public class Sequence 
    {
		/// <summary>
		/// Steps run in insertion order; each entry is a factory so an IEnumerator step is produced
		/// on every pass.
		/// </summary>
		List<Func<IEnumerator>> steps; // list of method to iterate
        public bool IsRunning {get; private set;}
		bool stopNow;
		bool stop;
		
        /// <summary>
		/// Use for static call.
		/// </summary>
		private Sequence(Func<IEnumerator> func = null,float initialDelay = 0f,float repeateRate = -1f, int numberOfRepeat = 1)
		{
			// The private constructor starts immediately only when a function is given; Create
			// passes none, so the caller must call Run or RunRepeat.
			steps = new List<Func<IEnumerator>>();
			stop = false;
			stopNow = false;

			if(func != null){
				steps.Add(func);
				
				//call the Global MonoBevaviour from Unity application to use the Coroutine system.
				MainThreadExecutor.StartSequence(this,numberOfRepeat,initialDelay,repeateRate);

			}
		}
		/// <summary>
		/// Used for static call.
		/// </summary>
		/// <returns>A new <see cref="Sequence"/> instance.</returns>
		public static Sequence Create(){
			return new Sequence();
		}
		
		
		/// <summary>
		/// Adds the method.
		/// </summary>
		/// <param name="function">Callback <see cref="Action"/>.</param>
		public Sequence AddMethod(Action function){
			// Returning null from a step makes the coroutine wait one frame after the action runs.
			steps.Add( () => {function(); return null;}); // wrap the method in IEnumerator
			return this;
		}

		public Sequence AddSequence(Sequence seq){
			// Copies the other sequence's steps as they are now; steps added to it later are not
			// picked up.
			steps.AddRange(seq.steps);
			return this;
		}
		
		
		/// <summary>
		/// Adds the method that waits one frame at the end.
		/// </summary>
		/// <param name="enumerator">Callback <see cref="IEnumerator"/>.</param>
		public Sequence AddMethod(IEnumerator enumerator){
			// The same enumerator instance is returned on every repeat, so after the first pass it
			// is already exhausted.
			steps.Add( () => {return enumerator;});
			return this;
		}
		
		/// <summary>
		/// Adds a delay.
		/// </summary>
		/// <param name="time">Time in seconds.</param>
		public Sequence AddDelay(float time){
			steps.Add( () => {return Delay(time);});
			return this;
		}
		
		/// <summary>
		/// Waits for 'time' seconds.
		/// </summary>
		/// <returns>The delay.</returns>
		/// <param name="time">Time in seconds.</param>
		IEnumerator Delay(float time){
			yield return new UnityEngine.WaitForSeconds(time);
		}
		
		/// <summary>
		/// Removes all calls and initialise.
		/// Use it only if want to redefine the sequence from scratch.
		/// </summary>
		public void Clear(){
			steps.Clear();
		}
		
		/// <summary>
		/// Stop the Coroutine when arriving in the next yield return
		/// </summary>
		public void Stop(){
			// Checked only after a full pass of the steps, so the current pass still finishes.
			stop = true;
		}

		/// <summary>
		/// Stop the Coroutine eatly as possible.
		/// </summary>
		public void StopNow(){
			// Checked before each step, so the remaining steps of the current pass are skipped.
			stopNow = true;
		}

		public void Run(float delay = 0f){
			RunRepeat(1,delay,0);
		}
		
		public void RunRepeat(int numberOfRepeat, float initialDelay = 0f,float repeateRate = 0f){
			// Both stop flags are reset so a sequence stopped earlier can be run again.
			stop = false;
			stopNow = false;
			MainThreadExecutor.StartSequence(this,numberOfRepeat,initialDelay,repeateRate);
		}
		
		
		public static void Run(IEnumerator enumerator, float delay = 0f){
			RunRepeat(enumerator,1,delay,0);
		}
		
		private static void RunRepeat(IEnumerator enumerator,int numberOfRepeat,  float initialDelay = 0f,float repeateRate = 0f){
			Func<IEnumerator> f = () => {return enumerator;};
			new Sequence(f,initialDelay,repeateRate,numberOfRepeat);
		}
		
		public static void RunRepeat(Func<IEnumerator> enumerator,  int numberOfRepeat, float initialDelay = 0f,float repeateRate = 0f){
			new Sequence(enumerator,initialDelay,repeateRate,numberOfRepeat);
		}
		

		public static void Run(Action function, float delay = 0f){
			RunRepeat(function,1,delay,0);
		}
		
		public static void RunRepeat(Action function, int numberOfRepeat, float initialDelay = 0f,float repeateRate = 0f){
			Func<IEnumerator> f = () => {function(); return null;};
			new Sequence(f,initialDelay,repeateRate,numberOfRepeat);
		}
		
		/// <summary>
		/// Simulation of a coroutine.
		/// </summary>
		/// <param name="thread">An instance of <see cref="MainThreadExecutor"/>.</param>
		/// <param name="initialDelay">Delay before the coroutine started.</param>
		public void RunOn(MainThreadExecutor thread,float initialDelay = 0f,float repeateRate = -1f, int numberOfRepeat = 1){
			thread.StartCoroutine(GlobalCoroutine(initialDelay,repeateRate,numberOfRepeat));
		}


		IEnumerator GlobalCoroutine(float initialDelay, float repeateRate,int numberOfRepeat){
			// A repeat count of -1 means repeat forever; i is only decremented for finite counts.
			int i = numberOfRepeat;

			IsRunning = true;
			// Zero or negative delay starts on the same frame.
			if(initialDelay > 0){
				yield return new UnityEngine.WaitForSeconds(initialDelay);
			}
			do{
				foreach(Func<IEnumerator> f in steps){
					if(stopNow){
						break;
					}
					yield return f(); // call the method
				}
				if(stop || stopNow){
					break;
				}

				if (numberOfRepeat != -1){
					i--;
				}
				// The repeat wait is skipped after the last pass, e.g. 3 repeats at rate 2 give
				// two 2-second waits.
				if(numberOfRepeat == -1 || i > 0){
					if(repeateRate>0f){
						yield return new UnityEngine.WaitForSeconds(repeateRate);
					}

				}

			} while ( i>0 || numberOfRepeat == -1);
			IsRunning = false;
			
			
		}


    }
}
