/*
 * Simulates a UGA vacuum system for a dummy instrument. Start and Stop run timed sequences that
 * switch components on CUGADummyInstrument one after another. Update advances the bypass and
 * backing line pressures by the wall-clock time since the last call or command and writes them
 * back to the instrument. Every delay goes through DoWork, which waits on shutDownEvent, so
 * SafeShutDown cuts a running sequence short. The sequences block the calling thread for many
 * seconds.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using WinApiLib;
using UGAUtilLib;
using UtilLib;

namespace InstrumentLib
{
	public class CVirtualExperiment
	{
		#region constant Variable Declarations
		
		/// <summary>
		/// Each time constant is the number of seconds to move across a full range, either between
		/// atmosphere and a minimum pressure or between room and maximum temperature.
		/// </summary>
		const double BypassPressureDownTime	= 30.0d;
		const double BypassPressureUpTime	= 30.0d;

		const double BackingPressureDownTime	= 60.0d;
		const double BackingPressureUpTime	= 360.0d;

		const double TurboPressureFirstTimeDown = 30.0d;
		const double TurboPressureFirstTimeUp = 60.0d;

		const double TurboPressureSecondTimeDown = 360.0d;
		const double TurboPressureSecondTimeUp = 360.0d;
		
		const double CapillaryHeatingTime = 60.0d;
		const double CapillaryCoolingTime = 360.0d;

		const double ChamberHeatingTime = 360.0d;
		const double ChamberCoolingTime = 360.0d;

		const double RGAHeatingTime = 180.0d;
		const double RGACoolingTime = 360.0d;

		const double TurboPumpHeatingTime = 180.0d;
		const double TurboPumpCoolingTime = 360.0d;

		#endregion
		#region private variables

		/// <summary>
		/// Target of all simulated state: Update writes pressures into it and the Go methods switch
		/// its components.
		/// </summary>
		private CUGADummyInstrument _instrument;
		private double _BypassLinePressure;
		protected double _BackingLinePressure;
		protected double _ChamberPressure;
		protected double _TurboPumpTemperature;
		protected double _CapillaryTemperature;
		protected double _ChamberTemperature;
		protected double _RGATemperature;
		private Double roomTemperature = 20.0d;
		private Double MaxTurboPumpTemperature = 120.0d;
		private Double MaxCapillaryTemperature =80.0d; 
		private Double MaxChamberTemperature =120.0d ;
		private Double MaxRGATemperature = 120.0d;

		/// <summary>
		/// Auto-reset, so one Set releases a single pending DoWork wait, or the next wait if none
		/// is pending, and then clears itself.
		/// </summary>
		private AutoResetEvent shutDownEvent;
		/// <summary>
		/// Timestamp of the last Update or mode command, from which Update measures elapsed
		/// seconds.
		/// </summary>
		private DateTime currentTime;

		/// <summary>
		/// atmospheric pressure in Torr
		/// </summary>
		private Double atmPressure = 760.0d; 

		/// <summary>
		/// Rate constants in 1/s for exponential pressure change, so that P = 760 * exp(-k * t)
		/// reaches the minimum exactly at the matching time constant.
		/// </summary>
		private double BypassPressureDownCoef;
		private double BypassPressureUpCoef;

		private double BackingPressureDownCoef;
		private double BackingPressureUpCoef;

		private double TurboPressureFirstDownCoef;
		private double TurboPressureFirstUpCoef;

		private double TurboPressureSecondDownCoef;
		private double TurboPressureSecondUpCoef;

		/// <summary>
		/// These are float literals widened to double, so the minima hold the float-rounded values.
		/// </summary>
		private double MinBypassLinePressure = 1e-4f;
		private double MinBackingLinePressure = 0.1f;
		private double MedChamberPressure = 1e-6f;
		private double MinChamberPressure = 1e-9f;

		/// <summary>
		/// Linear temperature rates in degrees per second across the room-to-maximum span.
		/// </summary>
		private double DT_CapillaryHeatingTime;
		private double DT_CapillaryCoolingTime;

		private double DT_ChamberHeatingTime;
		private double DT_ChamberCoolingTime;

		private double DT_RGAHeatingTime;
		private double DT_RGACoolingTime;

		private double DT_TurboPumpHeatingTime;
		private double DT_TurboPumpCoolingTime;
		#endregion

		#region public methods

		public CVirtualExperiment()
		{
			shutDownEvent = new AutoResetEvent(false);

			_BypassLinePressure = atmPressure;
			_BackingLinePressure	= atmPressure;
			_ChamberPressure	= atmPressure;

			// Example: ln(1e-4 / 760) is about -15.84, and dividing by 30 s gives a down rate of
			// about 0.528 per second.
			BypassPressureDownCoef = -(Math.Log(MinBypassLinePressure/atmPressure)) / BypassPressureDownTime;
			BypassPressureUpCoef  = -(Math.Log(MinBypassLinePressure/atmPressure)) / BypassPressureUpTime;

			// Example: ln(0.1 / 760) is about -8.94, giving about 0.149/s pumping down over 60 s
			// and about 0.0248/s venting up over 360 s.
			BackingPressureDownCoef = -(Math.Log(MinBackingLinePressure/atmPressure)) / BackingPressureDownTime;
			BackingPressureUpCoef = -(Math.Log(MinBackingLinePressure/atmPressure)) / BackingPressureUpTime;


			TurboPressureFirstDownCoef = -(Math.Log(MedChamberPressure/atmPressure)) / TurboPressureFirstTimeDown;
			TurboPressureFirstUpCoef =   -(Math.Log(MedChamberPressure/atmPressure)) / TurboPressureFirstTimeUp;

			// The chamber model has two stages: atmosphere to MedChamberPressure, then
			// MedChamberPressure to MinChamberPressure, each with its own time constants.
			TurboPressureSecondDownCoef = -(Math.Log(MinChamberPressure/MedChamberPressure)) / TurboPressureSecondTimeDown;
			TurboPressureSecondUpCoef =   -(Math.Log(MinChamberPressure/MedChamberPressure)) / TurboPressureSecondTimeUp;

			// Example: (80 - 20) / 60 gives 1 degree per second heating and (80 - 20) / 360, about
			// 0.167, cooling.
			DT_CapillaryHeatingTime = (MaxCapillaryTemperature - roomTemperature)/CapillaryHeatingTime;
			DT_CapillaryCoolingTime = (MaxCapillaryTemperature - roomTemperature)/CapillaryCoolingTime;

			DT_ChamberHeatingTime = (MaxChamberTemperature - roomTemperature)/ChamberHeatingTime;
			DT_ChamberCoolingTime = (MaxChamberTemperature - roomTemperature)/ChamberCoolingTime;


			DT_RGAHeatingTime = (MaxRGATemperature - roomTemperature)/RGAHeatingTime;
			DT_RGACoolingTime = (MaxRGATemperature - roomTemperature)/RGACoolingTime;

			DT_TurboPumpHeatingTime = (MaxTurboPumpTemperature-roomTemperature)/TurboPumpHeatingTime;
			DT_TurboPumpCoolingTime = (MaxTurboPumpTemperature-roomTemperature)/TurboPumpCoolingTime;

		}

		public CUGADummyInstrument Instrument
		{
			get {return _instrument;}
			set {_instrument = value;}
		}

		public virtual bool Start()
		{
			lock (this)
			{
				// Resetting the timestamp before the sequence starts makes the next Update measure
				// only time elapsed since this command.
				currentTime = DateTime.Now;
			}

			return GoStart();
		}

		public virtual bool Stop()
		{
			lock (this)
			{
				currentTime = DateTime.Now;
			}

			return GoStop();

		}

		public virtual bool Sleep()
		{

			lock (this)
			{
				currentTime = DateTime.Now;
			}

			return GoSleep();

		}

		public virtual bool Wake()
		{
			lock (this)
			{
				currentTime = DateTime.Now;
			}

			return GoWake();
		}

		public virtual bool BakeOn()
		{
		
			lock (this)
			{
				currentTime = DateTime.Now;
			}

			return GoBakeOn();

		}

		public virtual bool BakeOff()
		{
			lock (this)
			{
				currentTime = DateTime.Now;
			}

			return GoBakeOff();

		}

		public void Update()
		{
			lock (this)
			{
				if(this.Instrument == null)
					return;
			}

			DateTime now = DateTime.Now;
			// DateTime ticks are 100 ns each, so multiplying by 1e-7 gives seconds.
			long tk = now.Ticks - currentTime.Ticks;
			double nSec = tk*0.0000001;
			currentTime = now;

			// Bypass line pressure 재구성.
			if(Instrument.BypassPumpState == ComponentState.ON)
			{		
				if(_BypassLinePressure > MinBypassLinePressure)
				{
					// Example: with the bypass pump on for 2 s, pressure is multiplied by
					// exp(-0.528 * 2), about 0.35, so 760 Torr becomes about 265 Torr.
					_BypassLinePressure *= Math.Exp(-BypassPressureDownCoef * nSec);
				}
				// Calculating pressure was less than MinBypassLinePressure.
				// Then setup MinBypassLinePressure again.
				if(_BypassLinePressure < MinBypassLinePressure)
				{
					_BypassLinePressure = MinBypassLinePressure;
				}
			}
			else if(Instrument.BypassPumpState == ComponentState.OFF)
			{		
				if(_BypassLinePressure < atmPressure)
				{
					// Venting uses the same exponential form with a positive exponent, so pressure
					// rises from its current value toward atmosphere.
					_BypassLinePressure *= Math.Exp(BypassPressureUpCoef * nSec);
				}
				// Calculating pressure was greater than atmPressure. 
				// Then setup atmPressure again.
				if(_BypassLinePressure >atmPressure)
				{
					_BypassLinePressure = atmPressure;
				}
			}
			// Written back every call, so a pump state other than ON or OFF leaves the pressure
			// unchanged but still republished.
			this._instrument.BypassLinePressure = _BypassLinePressure;
			

			// Backing line pressure 재구성.
			if(Instrument.BackingPumpState == ComponentState.ON)
			{		
				if(_BackingLinePressure > MinBackingLinePressure)
				{
					_BackingLinePressure *= Math.Exp(-BackingPressureDownCoef * nSec);
				}
				// Calculating pressure was less than MinBackingLinePressure.
				// Then setup MinBackingLinePressure again.
				if(_BackingLinePressure < MinBackingLinePressure)
				{
					_BackingLinePressure = MinBackingLinePressure;
				}
			}
			else if(Instrument.BackingPumpState == ComponentState.OFF)
			{		
				if(_BackingLinePressure < atmPressure)
				{
					_BackingLinePressure *= Math.Exp(BackingPressureUpCoef * nSec);
				}
				// Calculating pressure was greater than atmPressure. 
				// Then setup atmPressure again.
				if(_BackingLinePressure >atmPressure)
				{
					_BackingLinePressure = atmPressure;
				}
			}
			Instrument.BackingLinePressure = _BackingLinePressure;
		}

		#endregion

		#region private functions

		/// <summary>
		/// Replays the sequence for the instrument's current mode; a null instrument gives false
		/// and any mode without a sequence gives true.
		/// </summary>
		public bool Go()
		{
			if(Instrument == null)
				return false;

			if(Instrument.CurrentMode == CurrentModeType.START)
			{
				return GoStart();
			}
			else if(Instrument.CurrentMode == CurrentModeType.STOP)
			{
				return GoStop();
			}
			else if(Instrument.CurrentMode == CurrentModeType.SLEEP)
			{
				return GoSleep();
			}

			return true;
		}

		/// <summary>
		/// The steps run in a fixed order with pauses totalling 24 s; a shutdown during any pause
		/// returns false and leaves the components switched so far as they are.
		/// </summary>
		private bool GoStart()
		{
			Instrument.SampleHeaterState = ComponentState.ON;
			if(!DoWork(3000))
				return false; 

			Instrument.BypassPumpState = ComponentState.ON;
			if(!DoWork(5000))
				return false; 

			Instrument.BypassValveState = ComponentState.ON;
			if(!DoWork(1000))
				return false; 

			Instrument.BackingPumpState = ComponentState.ON;
			if(!DoWork(5000))
				return false; 

			Instrument.TurboPumpState = ComponentState.ON;
			if(!DoWork(5000))
				return false; 

			Instrument.RGAState = ComponentState.ON;
			if(!DoWork(2000))
				return false; 

			Instrument.IGState = ComponentState.ON;			
			if(!DoWork(3000))
				return false; 

			// Once the turbo pump and gauges are on, the bypass path is switched off again.
			Instrument.BypassValveState = ComponentState.OFF;
			Instrument.BypassPumpState = ComponentState.OFF;
			return true;
		}

		private bool GoSleep()
		{
			return true;
		}

		private bool GoStop()
		{
			// Acts only when the mode is READY and switches it to STOP before shutting components
			// down in reverse order, with about 18 s of pauses.
			if(Instrument.CurrentMode == CurrentModeType.READY)
			{
				Instrument.CurrentMode = CurrentModeType.STOP;

				Instrument.SampleValveState = ComponentState.OFF;
				if(!DoWork(2000))
					return false;

				Instrument.BypassValveState = ComponentState.OFF;
				if(!DoWork(2000))
					return false;

				Instrument.IGState = ComponentState.OFF;
				if(!DoWork(2000))
					return false;

				Instrument.BypassPumpState = ComponentState.OFF;
				if(!DoWork(2000))
					return false;
		
				Instrument.RGAState = ComponentState.OFF;
				if(!DoWork(2000))
					return false;

				// An extra 5 s pause with no state change, between RGA off and turbo pump off.
				if(!DoWork(5000))
					return false;


				Instrument.TurboPumpState = ComponentState.OFF;
				if(!DoWork(3000))
					return false;

				Instrument.BackingPumpState = ComponentState.OFF;
			}
			return true;
		}

		private bool GoWake()
		{
			return true;
		}

		private bool GoBakeOn()
		{
			return true;
		}

		private bool GoBakeOff()
		{
			return true;
		}

		private bool DoWork(Int32 milliseconds)
		{
			// WaitOne returns true when shutdown was signalled, so DoWork returns false to abort;
			// on a timeout it returns true and the sequence continues.
			return !shutDownEvent.WaitOne(milliseconds,false);
		}
		#endregion

		#region public SafeShutdown
		public bool SafeShutDown()
		{
			// Aborts a running sequence at its current pause; if none is running, the next DoWork
			// call fails immediately.
			shutDownEvent.Set();
			return true;
		}
		#endregion
	}
}
