/*
 * Wraps one growable list of double values that starts empty.
 */
using System.Collections.Generic;

namespace LABViewTCP
{
    public class ChannelValues
    {
        public List<double> Values = new List<double>();
    }
}
