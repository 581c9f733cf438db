/*
 * An empty serializable container class with no data or behaviour.
 */
using System;
using System.Collections.Generic;

namespace Structure.LUMsearchManufFeatures.Container
{
    [Serializable]
    public class Application
    {
    }
}
