/*
 * Reply carrying a single integer Version, which defaults to zero.
 */
using System;

namespace FenbeVel.FitMate.Forms.ServerModels
{
    public class HomeResponse
    {
        public int Version { get; set; }
    }
}
