/*
 * Overrides ToString to call GetObjectString with a comma separator and two boolean flags.
 */
using System;
using Toolkit.Logging;
using System.Security.Cryptography;


namespace Toolkit.Utility
{
    public class MyClass
    {        
        public override string ToString()
        {
            return this.GetObjectString(',', true, false);
        }
    }
}
