using System;

namespace Zalterix.ColorLibrary
{
    /// <summary>
    /// Spectral reflectance: 31 reflectance factors (0 to 1) from 400 to 700 nm in 10 nm steps.
    /// </summary>
    [Serializable]
    public class Remission : Spectrum
    {
        public Remission()
        {
        }
    }
}
