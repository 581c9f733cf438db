/*
 * Exposes a settable list of parent BasicObject instances for a node.
 */
namespace Structure
{
    using System.Collections.Generic;

    internal interface INode
    {
        List<BasicObject> Parents { get; set; }
    }
}
