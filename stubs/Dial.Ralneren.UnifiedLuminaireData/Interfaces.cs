// Stand-in for the design program's luminaire-data COM library (Dial.Ralneren.LuminaireDataTools.Interfaces):
// the dispatch interfaces of the creator, the product, its data items, light-emitting objects and
// filters, with the members this program calls.
using System.Collections.Generic;

namespace Dial.Ralneren.LuminaireDataTools.Interfaces
{
    public interface IProductDisp6
    {
        string Manufacturer { get; set; }
        int ArticleID { get; set; }
        /// <summary>
        /// The product's <see cref="IFilterControllerDisp"/>; null until one is set.
        /// </summary>
        object FilterController { get; set; }
        int NrDataItems { get; }
        IReadOnlyList<object> DataItem { get; }
        /// <summary>
        /// Appends a new, empty data item and returns it.
        /// </summary>
        object AddDataItem();
        void set_UserProperty(string name, string value);
        /// <summary>
        /// The ULD as a byte array.
        /// </summary>
        object SaveSafeArray();
    }

    public interface IDataItemDisp8
    {
        string Name { get; set; }
        string ArticleNo { get; set; }
        int Shape3D { get; set; }
        /// <summary>
        /// X, Y and Z in m, boxed doubles.
        /// </summary>
        object Size { get; set; }
        int NrDataItems { get; }
        IReadOnlyList<object> DataItem { get; }
        int NrLightEmittingObj { get; }
        IReadOnlyList<object> LightEmittingObj { get; }
        /// <summary>
        /// Appends a new, empty light-emitting object and returns it.
        /// </summary>
        object AddLightEmittingObj(bool isEmergency);
    }

    public interface ILightEmittingObjDisp8
    {
        string Name { get; set; }
        int ID { get; set; }
        int Shape2D { get; set; }
        /// <summary>
        /// X, Y and Z in m, boxed doubles. Setting it makes the shape a square (Shape2D 1).
        /// </summary>
        object Size { get; set; }
        object Position { get; set; }
        /// <summary>
        /// About X, Y and Z in degrees, boxed doubles.
        /// </summary>
        object Rotation { get; set; }
        /// <summary>
        /// Fills the object (name, size, heights, lamps, photometry) from an LDT or IES file's bytes.
        /// </summary>
        void LoadFromSafearray(object data);
        void ClearLampData();
        void AddLampData(int noLamps, string name, string color, double totalFlux, double totalLoad);
    }

    public interface IFilterControllerDisp
    {
        int NrFilterObj { get; }
        object get_FilterObj(int index);
        void AddFilterObj(object filterObj);
        int NrFilterRelationObj { get; }
        object get_FilterRelationObj(int index);
        void AddFilterRelationObj(object filterRelationObj);
    }

    public interface IFilterRelationObjDisp
    {
        int ID { get; set; }
        int LeoID { get; set; }
        void AddFilterObjID(int filterObjId);
    }
}
