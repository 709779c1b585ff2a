/*
 * Keeps a rolling history of pressure, temperature and timestamp samples, each in its own list
 * capped at Maxsize entries. Every Add method hands its field to the shared AddPoint helper, which
 * creates the list on first use and, once the list is full, drops the oldest value before
 * appending. ClearAll empties the lists that exist and leaves null ones null. The lists are not
 * linked, so index i in one matches index i in timeList only if callers add one point to each for
 * every sample.
 */
using System.Collections.Generic;
using System;

namespace InstrumentLib
{
    public class CExperimentData
    {
        public List<double> BackingLinePressureList;
        public List<double> BypassLinePressureList;
        public List<double> ChamberPressureList;
        public List<double> TPTemperatureList;
        public List<double> CapillaryTemperatureList;
        public List<double> MainChamberTemperatureList;
        public List<double> RGATemperatureList;
        public List<DateTime> timeList;
        private int _maxsize = 100000;
        /// <summary>
        /// A new value affects only later adds, and lowering it does not trim a longer list:
        /// AddPoint then removes one and adds one, so that list keeps its current length.
        /// </summary>
        public int Maxsize { get => _maxsize; set => _maxsize = value; }

        public void ClearAll()
        {
            ClearList(BackingLinePressureList);
            ClearList(BypassLinePressureList);
            ClearList(ChamberPressureList);
            ClearList(TPTemperatureList);
            ClearList(CapillaryTemperatureList);
            ClearList(MainChamberTemperatureList);
            ClearList(RGATemperatureList);
            ClearList(timeList);
        }

        private void ClearList<T>(List<T> list)
        {
            if (list != null)
                list.Clear();
        }

        public void AddBackingLinePressurePoint(double val)
        {
            AddPoint(ref BackingLinePressureList, val);
        }

        public void AddBypassLinePressurePoint(double val)
        {
            AddPoint(ref BypassLinePressureList, val);
        }

        public void AddChamberPressurePoint(double val)
        {
            AddPoint(ref ChamberPressureList, val);
        }

        public void AddTPTemperaturePoint(double val)
        {
            AddPoint(ref TPTemperatureList, val);
        }

        public void CappilaryTemperaturePoint(double val)
        {
            AddPoint(ref CapillaryTemperatureList, val);
        }

        public void AddMainChamberTemperaturePoint(double val)
        {
            AddPoint(ref MainChamberTemperatureList, val);
        }

        public void AddRGATemperaturePoint(double val)
        {
            AddPoint(ref RGATemperatureList, val);
        }

        public void AddTimePoint(DateTime time)
        {
            AddPoint(ref timeList, time);
        }

        /// <summary>
        /// The list is passed by ref so that a list created here is stored back into the caller's
        /// field.
        /// </summary>
        private void AddPoint<T>(ref List<T> list, T val)
        {
            if (list == null)
                list = new List<T>(_maxsize);

            // With the default cap of 100000, the 100001st add removes index 0 and appends, so
            // Count stays at 100000.
            if (list.Count < _maxsize)
            {
                list.Add(val);
            }
            else
            {
                // RemoveAt(0) shifts every remaining element down one place. If Maxsize is zero
                // and the list is empty, this call throws ArgumentOutOfRangeException.
                list.RemoveAt(0);
                list.Add(val);
            }
        }
    }
}
