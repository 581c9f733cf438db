/*
 * Holds the fixed menu of thirteen sort choices for an article result list. Each choice pairs a
 * translated label with a sort key and a direction that ArticleSorter.SortArticles reads.
 * SortOrder hands out the same list instance on every read, so a change made by one caller is seen
 * by every later reader.
 */
using Dial.PlugInComponents.Model;
using Dial.PlugIns.Models;
using Dial.PlugIns.Models.Enums;
using System.Runtime.InteropServices;
using Translations = Dial.PlugInComponents.Translations;
using SortDirection = Dial.PlugIns.Models.Enums.SortOrder;

namespace Dial.PlugIns.Backend.ResultList;

public class ArticleSortOrder : IArticleSortOrder
{
	private readonly List<SortDefinition> _sortOrder;

	public List<SortDefinition> SortOrder => _sortOrder;

    public ArticleSortOrder()
    {
        var sortOrderLength = 13;
        var result = new List<SortDefinition>(sortOrderLength);
        // SetCount makes the list report 13 items up front so the span can fill it by index.
        // sortOrderLength must equal the number of assignments below: a larger value leaves
        // trailing slots unassigned, and a smaller one makes the highest index throw.
        CollectionsMarshal.SetCount(result, sortOrderLength);
        var span = CollectionsMarshal.AsSpan(result);

        // Entries appear to callers in this index order, and index 0 sorts by SortNum descending.
        span[0] = new SortDefinition { DisplayText = Translations.Translations.OrderBy, SortValue = SortValue.SortNum, Order = SortDirection.DESC };
        // Both name entries use SortValue.None. The sorter returns an ascending None result in its
        // name-first base order and sorts a descending None by Name explicitly.
        span[1] = new SortDefinition { DisplayText = Translations.Translations.ArticleNameAscending, SortValue = SortValue.None, Order = SortDirection.ASC };
        span[2] = new SortDefinition { DisplayText = Translations.Translations.ArticleNameDescending, SortValue = SortValue.None, Order = SortDirection.DESC };
        span[3] = new SortDefinition { DisplayText = Translations.Translations.ArticleNumberAscending, SortValue = SortValue.ArticleNumber, Order = SortDirection.ASC };
        span[4] = new SortDefinition { DisplayText = Translations.Translations.ArticleNumberDescending, SortValue = SortValue.ArticleNumber, Order = SortDirection.DESC };
        span[5] = new SortDefinition { DisplayText = Translations.Translations.PowerAscending, SortValue = SortValue.Power, Order = SortDirection.ASC };
        span[6] = new SortDefinition { DisplayText = Translations.Translations.PowerDescending, SortValue = SortValue.Power, Order = SortDirection.DESC };
        span[7] = new SortDefinition { DisplayText = Translations.Translations.LuminousFluxAscending, SortValue = SortValue.Flux, Order = SortDirection.ASC };
        span[8] = new SortDefinition { DisplayText = Translations.Translations.LuminousFluxDescending, SortValue = SortValue.Flux, Order = SortDirection.DESC };
        span[9] = new SortDefinition { DisplayText = Translations.Translations.ColourTemperatureAscending, SortValue = SortValue.CCT, Order = SortDirection.ASC };
        span[10] = new SortDefinition { DisplayText = Translations.Translations.ColourTemperatureDescending, SortValue = SortValue.CCT, Order = SortDirection.DESC };
        span[11] = new SortDefinition { DisplayText = Translations.Translations.LuminousEfficacyAscending, SortValue = SortValue.Efficiency, Order = SortDirection.ASC };
        span[12] = new SortDefinition { DisplayText = Translations.Translations.LuminousEfficacyDescending, SortValue = SortValue.Efficiency, Order = SortDirection.DESC };

        _sortOrder = result;
    }
}
