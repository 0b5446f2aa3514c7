/*
 * Prints to the console whatever CreateArray.CreateBigArray returns.
 */
using System;

namespace Dll_try_bigarray.Example
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine(new CreateArray().CreateBigArray());
        }
    }
}
