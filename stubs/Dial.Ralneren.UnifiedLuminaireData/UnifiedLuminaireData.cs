// Stand-in for the design program's luminaire-data COM library (Dial.Ralneren.UnifiedLuminaireData):
// the product, data item, light-emitting object and filter objects, each over the luminaire-data
// library's stand-in (UnifiedLuminaireDataTools), whose document it writes.
using System;
using System.Collections.Generic;
using System.Linq;
using Dial.Ralneren.LuminaireDataTools.Interfaces;
using Dial.Ralneren.UnifiedLuminaireData.Content;
using LuminaireDataTools.Impl;
using UnifiedLuminaireDataTools.Abstract;
using UnifiedLuminaireDataTools.Abstract.DataItem;
using UnifiedLuminaireDataTools.Abstract.LightEmittingObj;
using UnifiedLuminaireDataTools.Impl;
using UnifiedLuminaireDataTools.Impl.DataItem;
using UnifiedLuminaireDataTools.Impl.LightEmittingObj;

namespace Dial.Ralneren.UnifiedLuminaireData
{
    public class ProductClass : IProductDisp6
    {
        private readonly IUldProduct _product;
        private FilterController _filterController;

        public ProductClass() : this(new UldProduct())
        {
        }

        internal ProductClass(IUldProduct product)
        {
            _product = product;
            if (product.Filters.Count > 0 || product.FilterRelations.Count > 0)
                _filterController = new FilterController(product.Filters, product.FilterRelations);
        }

        public string Manufacturer
        {
            get => _product.Manufacturer;
            set => _product.Manufacturer = value;
        }

        public int ArticleID
        {
            get => _product.ArticleId;
            set => _product.ArticleId = value;
        }

        public object FilterController
        {
            get => _filterController;
            set => _filterController = (FilterController)value;
        }

        public int NrDataItems => _product.DataItems.Count;

        public IReadOnlyList<object> DataItem => _product.DataItems.Select(d => (object)new DataItemClass(d)).ToList();

        public object AddDataItem()
        {
            var dataItem = new UldDataItem(_product);
            _product.DataItems.Add(dataItem);
            return new DataItemClass(dataItem);
        }

        public void set_UserProperty(string name, string value)
        {
            _product.UserProperties[name] = value;
        }

        public object SaveSafeArray() => Synchronized().SaveToArray();

        /// <summary>
        /// The product with the filters of its controller.
        /// </summary>
        internal IUldProduct Synchronized()
        {
            if (_filterController != null && !ReferenceEquals(_filterController.Filters, _product.Filters))
            {
                _product.Filters.Clear();
                foreach (UldFilter filter in _filterController.Filters) _product.Filters.Add(filter);
                _product.FilterRelations.Clear();
                foreach (UldFilterRelation relation in _filterController.Relations) _product.FilterRelations.Add(relation);
            }
            return _product;
        }
    }

    public class DataItemClass : IDataItemDisp8
    {
        private readonly IUldDataItem _dataItem;

        internal DataItemClass(IUldDataItem dataItem) => _dataItem = dataItem;

        /// <summary>
        /// Name and article number are the data item's first text.
        /// </summary>
        public string Name
        {
            get => _dataItem.Texts.FirstOrDefault()?.Name;
            set => Text().Name = value;
        }

        public string ArticleNo
        {
            get => _dataItem.Texts.FirstOrDefault()?.ArticleNo;
            set => Text().ArticleNo = value;
        }

        public int Shape3D
        {
            get => (int)_dataItem.Shape;
            set => _dataItem.Shape = (Shape3dCodes)value;
        }

        public object Size
        {
            get => Vector.Get(_dataItem.Size);
            set => Vector.Set(_dataItem.Size, value);
        }

        public int NrDataItems => _dataItem.DataItems.Count;

        public IReadOnlyList<object> DataItem => _dataItem.DataItems.Select(d => (object)new DataItemClass(d)).ToList();

        public int NrLightEmittingObj => _dataItem.LightEmittingObjs.Count;

        public IReadOnlyList<object> LightEmittingObj
            => _dataItem.LightEmittingObjs.Select(l => (object)new LightEmittingObjClass(l)).ToList();

        public object AddLightEmittingObj(bool isEmergency)
        {
            var leo = new UldLightEmittingObject(isEmergency, _dataItem);
            _dataItem.LightEmittingObjs.Add(leo);
            return new LightEmittingObjClass(leo);
        }

        private UldDataItemText Text()
        {
            if (_dataItem.Texts.Count == 0) _dataItem.Texts.Add(new UldDataItemText());
            return _dataItem.Texts[0];
        }
    }

    public class LightEmittingObjClass : ILightEmittingObjDisp8
    {
        private readonly IUldLightEmittingObject _leo;

        /// <summary>
        /// A light-emitting object of no data item.
        /// </summary>
        public LightEmittingObjClass() : this(new UldLightEmittingObject(false, null))
        {
        }

        internal LightEmittingObjClass(IUldLightEmittingObject leo) => _leo = leo;

        public string Name
        {
            get => _leo.Name;
            set => _leo.Name = value;
        }

        public int ID
        {
            get => _leo.Id;
            set => _leo.Id = value;
        }

        public int Shape2D
        {
            get => _leo.Shape2D;
            set => _leo.Shape2D = value;
        }

        public object Size
        {
            get => Vector.Get(_leo.Size);
            set
            {
                Vector.Set(_leo.Size, value);
                _leo.Shape2D = 1;
            }
        }

        public object Position
        {
            get => Vector.Get(_leo.Position);
            set => Vector.Set(_leo.Position, value);
        }

        public object Rotation
        {
            get => Vector.Get(_leo.Rotation);
            set => Vector.Set(_leo.Rotation, value);
        }

        public void LoadFromSafearray(object data)
        {
            if (!UldCreator.DefaultInstance.TryEnrichLightEmittingObj(_leo, (byte[])data))
                throw new ArgumentException("The data is no photometry file.", nameof(data));
        }

        public void ClearLampData() => _leo.LampDatas.Clear();

        public void AddLampData(int noLamps, string name, string color, double totalFlux, double totalLoad)
        {
            var lampData = new UldLampData { NoLamps = noLamps, TotalFlux = totalFlux, TotalLoad = totalLoad };
            lampData.Texts.Add(new UnifiedLuminaireDataTools.Abstract.LampData.UldLampText { Name = name, Color = color });
            _leo.LampDatas.Add(lampData);
        }
    }

    public class FilterController : IFilterControllerDisp
    {
        public FilterController() : this(new List<UldFilter>(), new List<UldFilterRelation>())
        {
        }

        internal FilterController(IList<UldFilter> filters, IList<UldFilterRelation> relations)
        {
            Filters = filters;
            Relations = relations;
        }

        internal IList<UldFilter> Filters { get; }

        internal IList<UldFilterRelation> Relations { get; }

        public int NrFilterObj => Filters.Count;

        public object get_FilterObj(int index) => new FilterObj(Filters[index]);

        public void AddFilterObj(object filterObj) => Filters.Add(((FilterObj)filterObj).Filter);

        public int NrFilterRelationObj => Relations.Count;

        public object get_FilterRelationObj(int index) => new FilterRelationObjClass(Relations[index]);

        public void AddFilterRelationObj(object filterRelationObj) => Relations.Add(((FilterRelationObjClass)filterRelationObj).Relation);
    }

    public class FilterObj
    {
        public FilterObj() : this(new UldFilter())
        {
        }

        internal FilterObj(UldFilter filter) => Filter = filter;

        internal UldFilter Filter { get; }

        public int ID
        {
            get => Filter.Id;
            set => Filter.Id = value;
        }

        public string SpectrumName
        {
            get => Filter.SpectrumName;
            set => Filter.SpectrumName = value;
        }

        public void set_ArticleName(short languageId, string name) => Filter.Names[languageId] = name;

        public void set_ArticleNo(short languageId, string number) => Filter.Numbers[languageId] = number;

        public void put_Spectrum(_SPECTRUM spectrum)
        {
            Filter.Spectrum = spectrum.Values;
            Filter.SpectrumType = (int)spectrum.Type;
        }
    }

    public class FilterRelationObjClass : IFilterRelationObjDisp
    {
        public FilterRelationObjClass() : this(new UldFilterRelation())
        {
        }

        internal FilterRelationObjClass(UldFilterRelation relation) => Relation = relation;

        internal UldFilterRelation Relation { get; }

        public int ID
        {
            get => Relation.Id;
            set => Relation.Id = value;
        }

        public int LeoID
        {
            get => Relation.LeoId;
            set => Relation.LeoId = value;
        }

        public void AddFilterObjID(int filterObjId) => Relation.FilterIds.Add(filterObjId);
    }

    /// <summary>
    /// Vectors as the dispatch interfaces pass them: arrays of three boxed doubles.
    /// </summary>
    internal static class Vector
    {
        public static object Get(UldVector vector) => new object[] { vector.X, vector.Y, vector.Z };

        public static void Set(UldVector vector, object value)
        {
            var values = (object[])value;
            vector.X = Convert.ToDouble(values[0]);
            vector.Y = Convert.ToDouble(values[1]);
            vector.Z = Convert.ToDouble(values[2]);
        }
    }
}
