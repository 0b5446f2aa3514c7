/*
 * Doubles a double array's length until allocation throws, then returns the last successful length
 * joined to the exception text.
 */
using System;

namespace Dll_try_bigarray
{
    public class CreateArray
    {
        public string CreateBigArray()
        {
            string returnVar = "";
            double[] workVar;
            Int64 size = 2;
            try
            {
                while (true)
                {
                    workVar = new double[size];
                    size = size * 2;
                    // Reads Length, not size, because size already holds the next, untried doubled
                    // value.
                    returnVar = workVar.Length.ToString();
                }
            }
            catch (Exception e)
            {
                returnVar += e.ToString();
            }
            return returnVar;
        }
    }
}
