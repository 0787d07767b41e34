/*
 * Defines the catalog of fields that reports can select, filter and group on, and turns a chosen
 * set of fields into a SQL select builder. Each data area is a tree of FieldNode objects whose
 * children tie a filter label to one or more database fields. Each tree is wrapped in a
 * FieldsSource, and the constructor links these sources to one another in dependency order, then
 * numbers the top-level children across all sources. Lookup methods match saved ColumnSettings
 * back to nodes, pick the source that covers a set of nodes, and add the sources that link a
 * selection together. BuildSelect derives the column list, FROM clause and GROUP BY from the
 * chosen nodes, and static methods hand out cached, translated labels for filter types, filter
 * logics and combine logics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.SQL;
using Warehouse.ReportDesigner;

/// <summary>
/// Each constructor call builds a fresh set of node trees and sources, while the three label caches
/// are static and shared by all instances. BuildSelect and the label methods are static and read no
/// instance fields, only their arguments and global configuration.
/// </summary>
internal sealed class ReportFieldCatalog
{
    /// <summary>
    /// Root nodes of all trees. FindNodeForSettings searches them in this order when it is given no
    /// node list, so an earlier tree wins when two trees hold children with the same field array.
    /// This order differs from Sources and has no effect on the numbers AssignIndexes gives out.
    /// </summary>
    private readonly List<FieldNode> Fields;
    /// <summary>
    /// One source per tree, each assigned once in the constructor. A source handed to another
    /// source's constructor must already be assigned, because until then the field is null and that
    /// null would be passed in the array instead.
    /// </summary>
    private readonly FieldsSource sourceLocations;
    private readonly FieldsSource sourcePartners;
    private readonly FieldsSource sourceRelatedLocations;
    private readonly FieldsSource sourceUsers;
    private readonly FieldsSource sourceLots;
    private readonly FieldsSource sourceVatGroups;
    private readonly FieldsSource sourceItemPrices;
    private readonly FieldsSource sourceItems;
    private readonly FieldsSource sourceStock;
    private readonly FieldsSource sourceOperationOperators;
    private readonly FieldsSource sourceOperationUsers;
    private readonly FieldsSource sourceOperationLocations;
    private readonly FieldsSource sourceRelatedPartners;
    private readonly FieldsSource sourceDetailPartners;
    private readonly FieldsSource sourceOperations;
    private readonly FieldsSource sourceOperationDetails;
    private readonly FieldsSource sourceCashEntries;
    private readonly FieldsSource sourcePaymentTypes;
    private readonly FieldsSource sourcePayments;
    private readonly FieldsSource sourceTurnoverPartners;
    private readonly FieldsSource sourceTurnover;
    private readonly FieldsSource sourceApplicationLog;
    /// <summary>
    /// All twenty-two sources. AssignIndexes numbers their children in this order, and CloneSources
    /// copies them in this order.
    /// </summary>
    private readonly List<FieldsSource> Sources;
    /// <summary>
    /// Built on the first call to GetFilterTypeLabels and never reset here. The labels therefore
    /// stay in whatever language Translator returned on that first call.
    /// </summary>
    private static Dictionary<FilterType, string> filterTypeLabels;
    /// <summary>
    /// Follows the same lazy pattern as filterTypeLabels and is filled by GetFilterLogicLabels.
    /// </summary>
    private static Dictionary<DataFilterLogic, string> filterLogicLabels;
    /// <summary>
    /// A list rather than a dictionary, so callers get the entries in the written order, 0, 2, 1,
    /// 3. Filled by GetCombineLogicLabels.
    /// </summary>
    private static List<KeyValuePair<ConditionCombineLogic, string>> combineLogicLabels;

    /// <summary>
    /// Instance field initializers like this one run before the constructor body, so every tree
    /// exists by the time the constructor wraps the trees in sources. The locations tree is rooted
    /// on (DbTable)15. Two of its children are built with (DbTable)16 and an empty child array;
    /// GetTables adds a node's own table and its parent's, and GetFromClause joins table 16 onto
    /// 15. The last child has no caption string and carries field 250, which GetSelectColumns
    /// computes with GetAttachedTagsConcatStatement under the SQL provider.
    /// </summary>
    private readonly FieldNode locations = new FieldNode(Translator.GetString(StringResolver.GetString(-869284291)), (DbTable)15, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)88, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)208 }),
        new FieldNode((DataFilterLabel)89, Translator.GetString(StringResolver.GetString(-869282044)), new DbField[] { (DataField)209 }),
        new FieldNode((DataFilterLabel)90, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)210 }),
        new FieldNode((DataFilterLabel)93, Translator.GetString(StringResolver.GetString(-869284346)), new DbField[] { (DataField)211 }),
        new FieldNode((DataFilterLabel)91, Translator.GetString(StringResolver.GetString(-869284247)), new DbField[] { (DataField)212 }),
        new FieldNode((DataFilterLabel)92, Translator.GetString(StringResolver.GetString(-869284251)), new DbField[] { (DataField)213 }),
        new FieldNode((DataFilterLabel)94, Translator.GetString(StringResolver.GetString(-869284237)), new DbField[] { (DataField)215 }),
        new FieldNode((DataFilterLabel)98, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)221 }, (DbTable)16, new FieldNode[0]),
        new FieldNode((DataFilterLabel)99, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)222 }, (DbTable)16, new FieldNode[0]),
        new FieldNode((DataFilterLabel)105, new DbField[] { (DataField)250 })
    });

    /// <summary>
    /// Rooted on (DbTable)36, which GetFromClause joins onto 17, or else onto 22. The two children
    /// on (DbTable)37 are joined onto 36 in turn. The children reuse several caption ids of the
    /// locations tree, over fields 1021 to 1029.
    /// </summary>
    private readonly FieldNode relatedLocations = new FieldNode(Translator.GetString(StringResolver.GetString(-869283929)), (DbTable)36, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)430, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)1021 }),
        new FieldNode((DataFilterLabel)431, Translator.GetString(StringResolver.GetString(-869282044)), new DbField[] { (DataField)1022 }),
        new FieldNode((DataFilterLabel)432, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)1023 }),
        new FieldNode((DataFilterLabel)433, Translator.GetString(StringResolver.GetString(-869284251)), new DbField[] { (DataField)1026 }),
        new FieldNode((DataFilterLabel)435, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)1028 }, (DbTable)37, new FieldNode[0]),
        new FieldNode((DataFilterLabel)436, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)1029 }, (DbTable)37, new FieldNode[0])
    });

    /// <summary>
    /// Rooted on (DbTable)46, which GetFromClause joins only onto 20 or uses to start the clause;
    /// the children on (DbTable)47 join onto 46. The last child's field 963 is computed under the
    /// SQL provider with a third string argument and is grouped by alias in GetGroupByColumns. Most
    /// children pass no caption string, only a label and one field.
    /// </summary>
    private readonly FieldNode relatedPartners = new FieldNode(Translator.GetString(StringResolver.GetString(-869283959)), (DbTable)46, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)249, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)915 }),
        new FieldNode((DataFilterLabel)250, new DbField[] { (DataField)916 }),
        new FieldNode((DataFilterLabel)251, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)917 }),
        new FieldNode((DataFilterLabel)252, Translator.GetString(StringResolver.GetString(-869284346)), new DbField[] { (DataField)918 }),
        new FieldNode((DataFilterLabel)253, new DbField[] { (DataField)919 }),
        new FieldNode((DataFilterLabel)254, new DbField[] { (DataField)920 }),
        new FieldNode((DataFilterLabel)255, new DbField[] { (DataField)921 }),
        new FieldNode((DataFilterLabel)256, new DbField[] { (DataField)922 }),
        new FieldNode((DataFilterLabel)257, new DbField[] { (DataField)923 }),
        new FieldNode((DataFilterLabel)258, new DbField[] { (DataField)924 }),
        new FieldNode((DataFilterLabel)259, new DbField[] { (DataField)925 }),
        new FieldNode((DataFilterLabel)260, new DbField[] { (DataField)926 }),
        new FieldNode((DataFilterLabel)261, new DbField[] { (DataField)927 }),
        new FieldNode((DataFilterLabel)262, new DbField[] { (DataField)928 }),
        new FieldNode((DataFilterLabel)263, new DbField[] { (DataField)929 }),
        new FieldNode((DataFilterLabel)264, new DbField[] { (DataField)930 }),
        new FieldNode((DataFilterLabel)265, new DbField[] { (DataField)931 }),
        new FieldNode((DataFilterLabel)266, new DbField[] { (DataField)932 }),
        new FieldNode((DataFilterLabel)267, new DbField[] { (DataField)933 }),
        new FieldNode((DataFilterLabel)268, new DbField[] { (DataField)934 }),
        new FieldNode((DataFilterLabel)269, new DbField[] { (DataField)935 }),
        new FieldNode((DataFilterLabel)270, new DbField[] { (DataField)936 }),
        new FieldNode((DataFilterLabel)271, new DbField[] { (DataField)937 }),
        new FieldNode((DataFilterLabel)272, new DbField[] { (DataField)938 }),
        new FieldNode((DataFilterLabel)273, new DbField[] { (DataField)939 }),
        new FieldNode((DataFilterLabel)274, new DbField[] { (DataField)940 }),
        new FieldNode((DataFilterLabel)275, new DbField[] { (DataField)941 }),
        new FieldNode((DataFilterLabel)276, new DbField[] { (DataField)944 }),
        new FieldNode((DataFilterLabel)277, new DbField[] { (DataField)945 }),
        new FieldNode((DataFilterLabel)278, new DbField[] { (DataField)946 }),
        new FieldNode((DataFilterLabel)279, new DbField[] { (DataField)947 }),
        new FieldNode((DataFilterLabel)280, new DbField[] { (DataField)951 }),
        new FieldNode((DataFilterLabel)281, new DbField[] { (DataField)954 }),
        new FieldNode((DataFilterLabel)282, new DbField[] { (DataField)955 }),
        new FieldNode((DataFilterLabel)283, new DbField[] { (DataField)957 }),
        new FieldNode((DataFilterLabel)285, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)960 }, (DbTable)47, new FieldNode[0]),
        new FieldNode((DataFilterLabel)286, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)961 }, (DbTable)47, new FieldNode[0]),
        new FieldNode((DataFilterLabel)288, new DbField[] { (DataField)963 })
    });

    /// <summary>
    /// Rooted on (DbTable)48, which is joined in two template steps when table 18 is present; the
    /// children on (DbTable)49 join onto 48. The field of the first child, 968, is also the one
    /// sourceDetailPartners receives as its data field.
    /// </summary>
    private readonly FieldNode detailPartners = new FieldNode(Translator.GetString(StringResolver.GetString(-869283940)), (DbTable)48, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)290, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)968 }),
        new FieldNode((DataFilterLabel)291, new DbField[] { (DataField)969 }),
        new FieldNode((DataFilterLabel)292, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)970 }),
        new FieldNode((DataFilterLabel)293, Translator.GetString(StringResolver.GetString(-869284346)), new DbField[] { (DataField)971 }),
        new FieldNode((DataFilterLabel)294, new DbField[] { (DataField)972 }),
        new FieldNode((DataFilterLabel)295, new DbField[] { (DataField)973 }),
        new FieldNode((DataFilterLabel)296, new DbField[] { (DataField)974 }),
        new FieldNode((DataFilterLabel)297, new DbField[] { (DataField)975 }),
        new FieldNode((DataFilterLabel)298, new DbField[] { (DataField)976 }),
        new FieldNode((DataFilterLabel)299, new DbField[] { (DataField)977 }),
        new FieldNode((DataFilterLabel)300, new DbField[] { (DataField)978 }),
        new FieldNode((DataFilterLabel)301, new DbField[] { (DataField)979 }),
        new FieldNode((DataFilterLabel)302, new DbField[] { (DataField)980 }),
        new FieldNode((DataFilterLabel)303, new DbField[] { (DataField)981 }),
        new FieldNode((DataFilterLabel)304, new DbField[] { (DataField)982 }),
        new FieldNode((DataFilterLabel)305, new DbField[] { (DataField)983 }),
        new FieldNode((DataFilterLabel)306, new DbField[] { (DataField)984 }),
        new FieldNode((DataFilterLabel)307, new DbField[] { (DataField)985 }),
        new FieldNode((DataFilterLabel)308, new DbField[] { (DataField)986 }),
        new FieldNode((DataFilterLabel)309, new DbField[] { (DataField)987 }),
        new FieldNode((DataFilterLabel)310, new DbField[] { (DataField)988 }),
        new FieldNode((DataFilterLabel)311, new DbField[] { (DataField)989 }),
        new FieldNode((DataFilterLabel)312, new DbField[] { (DataField)990 }),
        new FieldNode((DataFilterLabel)313, new DbField[] { (DataField)991 }),
        new FieldNode((DataFilterLabel)314, new DbField[] { (DataField)992 }),
        new FieldNode((DataFilterLabel)315, new DbField[] { (DataField)993 }),
        new FieldNode((DataFilterLabel)316, new DbField[] { (DataField)994 }),
        new FieldNode((DataFilterLabel)317, new DbField[] { (DataField)997 }),
        new FieldNode((DataFilterLabel)318, new DbField[] { (DataField)998 }),
        new FieldNode((DataFilterLabel)319, new DbField[] { (DataField)999 }),
        new FieldNode((DataFilterLabel)320, new DbField[] { (DataField)1000 }),
        new FieldNode((DataFilterLabel)321, new DbField[] { (DataField)1004 }),
        new FieldNode((DataFilterLabel)322, new DbField[] { (DataField)1007 }),
        new FieldNode((DataFilterLabel)323, new DbField[] { (DataField)1008 }),
        new FieldNode((DataFilterLabel)324, new DbField[] { (DataField)1010 }),
        new FieldNode((DataFilterLabel)326, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)1013 }, (DbTable)49, new FieldNode[0]),
        new FieldNode((DataFilterLabel)327, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)1014 }, (DbTable)49, new FieldNode[0]),
        new FieldNode((DataFilterLabel)329, new DbField[] { (DataField)1016 })
    });

    /// <summary>
    /// Rooted on (DbTable)20, which is joined onto 17, or else onto 22, with the (DbTable)21
    /// children joined onto 20. The last child's field 652 is computed by
    /// GetAttachedTagsConcatStatement under the SQL provider. Its label 247 is also used by the
    /// last child of turnoverPartners; FindNodeForSettings matches on fields, not labels, so the
    /// two nodes stay distinct there.
    /// </summary>
    private readonly FieldNode partners = new FieldNode(Translator.GetString(StringResolver.GetString(-869283869)), (DbTable)20, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)202, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)581 }),
        new FieldNode((DataFilterLabel)203, new DbField[] { (DataField)582 }),
        new FieldNode((DataFilterLabel)204, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)583 }),
        new FieldNode((DataFilterLabel)205, Translator.GetString(StringResolver.GetString(-869284346)), new DbField[] { (DataField)584 }),
        new FieldNode((DataFilterLabel)206, new DbField[] { (DataField)585 }),
        new FieldNode((DataFilterLabel)207, new DbField[] { (DataField)586 }),
        new FieldNode((DataFilterLabel)208, new DbField[] { (DataField)587 }),
        new FieldNode((DataFilterLabel)209, new DbField[] { (DataField)588 }),
        new FieldNode((DataFilterLabel)210, new DbField[] { (DataField)589 }),
        new FieldNode((DataFilterLabel)211, new DbField[] { (DataField)590 }),
        new FieldNode((DataFilterLabel)212, new DbField[] { (DataField)591 }),
        new FieldNode((DataFilterLabel)213, new DbField[] { (DataField)592 }),
        new FieldNode((DataFilterLabel)214, new DbField[] { (DataField)593 }),
        new FieldNode((DataFilterLabel)215, new DbField[] { (DataField)594 }),
        new FieldNode((DataFilterLabel)216, new DbField[] { (DataField)595 }),
        new FieldNode((DataFilterLabel)217, new DbField[] { (DataField)596 }),
        new FieldNode((DataFilterLabel)218, new DbField[] { (DataField)597 }),
        new FieldNode((DataFilterLabel)219, new DbField[] { (DataField)598 }),
        new FieldNode((DataFilterLabel)220, new DbField[] { (DataField)599 }),
        new FieldNode((DataFilterLabel)221, new DbField[] { (DataField)600 }),
        new FieldNode((DataFilterLabel)222, new DbField[] { (DataField)601 }),
        new FieldNode((DataFilterLabel)223, new DbField[] { (DataField)602 }),
        new FieldNode((DataFilterLabel)224, new DbField[] { (DataField)603 }),
        new FieldNode((DataFilterLabel)225, new DbField[] { (DataField)604 }),
        new FieldNode((DataFilterLabel)226, new DbField[] { (DataField)605 }),
        new FieldNode((DataFilterLabel)227, new DbField[] { (DataField)606 }),
        new FieldNode((DataFilterLabel)228, new DbField[] { (DataField)607 }),
        new FieldNode((DataFilterLabel)229, new DbField[] { (DataField)610 }),
        new FieldNode((DataFilterLabel)230, new DbField[] { (DataField)611 }),
        new FieldNode((DataFilterLabel)231, new DbField[] { (DataField)612 }),
        new FieldNode((DataFilterLabel)232, new DbField[] { (DataField)613 }),
        new FieldNode((DataFilterLabel)233, new DbField[] { (DataField)614 }),
        new FieldNode((DataFilterLabel)235, new DbField[] { (DataField)618 }),
        new FieldNode((DataFilterLabel)236, new DbField[] { (DataField)620 }),
        new FieldNode((DataFilterLabel)237, new DbField[] { (DataField)621 }),
        new FieldNode((DataFilterLabel)238, new DbField[] { (DataField)622 }),
        new FieldNode((DataFilterLabel)239, new DbField[] { (DataField)623 }),
        new FieldNode((DataFilterLabel)240, new DbField[] { (DataField)624 }),
        new FieldNode((DataFilterLabel)241, new DbField[] { (DataField)286 }),
        new FieldNode((DataFilterLabel)242, new DbField[] { (DataField)287 }),
        new FieldNode((DataFilterLabel)244, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)649 }, (DbTable)21, new FieldNode[0]),
        new FieldNode((DataFilterLabel)245, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)650 }, (DbTable)21, new FieldNode[0]),
        new FieldNode((DataFilterLabel)247, new DbField[] { (DataField)652 })
    });

    /// <summary>
    /// Rooted on (DbTable)30, which is joined onto the first of tables 2, 22 or 1 that is present;
    /// the (DbTable)31 children join onto 30. Field 767 on the last child is one of the computed
    /// tag fields. The fourth child's caption id also appears in the items, operationUsers and
    /// operationOperators trees.
    /// </summary>
    private readonly FieldNode users = new FieldNode(Translator.GetString(StringResolver.GetString(-869283855)), (DbTable)30, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)386, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)726 }),
        new FieldNode((DataFilterLabel)387, new DbField[] { (DataField)727 }),
        new FieldNode((DataFilterLabel)388, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)728 }),
        new FieldNode((DataFilterLabel)389, Translator.GetString(StringResolver.GetString(-869283892)), new DbField[] { (DataField)729 }),
        new FieldNode((DataFilterLabel)390, new DbField[] { (DataField)730 }),
        new FieldNode((DataFilterLabel)391, new DbField[] { (DataField)731 }),
        new FieldNode((DataFilterLabel)392, new DbField[] { (DataField)734 }),
        new FieldNode((DataFilterLabel)393, new DbField[] { (DataField)735 }),
        new FieldNode((DataFilterLabel)395, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)764 }, (DbTable)31, new FieldNode[0]),
        new FieldNode((DataFilterLabel)396, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)765 }, (DbTable)31, new FieldNode[0]),
        new FieldNode((DataFilterLabel)398, new DbField[] { (DataField)767 })
    });

    /// <summary>
    /// Rooted on (DbTable)12, which is joined onto 27 in preference to 18. Label 112 is listed
    /// ahead of 111, and AssignIndexes numbers children in listed order, so 112 gets the lower
    /// index.
    /// </summary>
    private readonly FieldNode lots = new FieldNode(Translator.GetString(StringResolver.GetString(-869283873)), (DbTable)12, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)109, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)203 }),
        new FieldNode((DataFilterLabel)110, new DbField[] { (DataField)204 }),
        new FieldNode((DataFilterLabel)112, new DbField[] { (DataField)205 }),
        new FieldNode((DataFilterLabel)111, new DbField[] { (DataField)206 }),
        new FieldNode((DataFilterLabel)113, new DbField[] { (DataField)207 })
    });

    /// <summary>
    /// Rooted on (DbTable)27, the last of the five base tables GetFromClause checks, so this table
    /// decides the start of the clause whenever it is present. AddLinkingSources skips a parent
    /// rooted on this table when a source rooted on table 17 is already in the list. The caption
    /// comes from the two-argument Translator.GetString overload.
    /// </summary>
    private readonly FieldNode stock = new FieldNode(Translator.GetString(StringResolver.GetString(-869284055), StringResolver.GetString(-869284059)), (DbTable)27, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)381, new DbField[] { (DataField)712 }),
        new FieldNode((DataFilterLabel)382, new DbField[] { (DataField)713 }),
        new FieldNode((DataFilterLabel)385, new DbField[] { (DataField)716 })
    });

    /// <summary>
    /// The caption is picked from UseSalesTaxInsteadOfVAT when the catalog is constructed, so a
    /// later change of that setting is seen only by a newly built catalog. Rooted on (DbTable)34,
    /// which GetFromClause joins onto 8.
    /// </summary>
    private readonly FieldNode vatGroups = new FieldNode(BusinessDomain.AppConfiguration.UseSalesTaxInsteadOfVAT ?
        Translator.GetString(StringResolver.GetString(-869284069)) :
        Translator.GetString(StringResolver.GetString(-869284085)), (DbTable)34, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)426, new DbField[] { (DataField)776 }),
        new FieldNode((DataFilterLabel)427, new DbField[] { (DataField)777 }),
        new FieldNode((DataFilterLabel)428, new DbField[] { (DataField)778 }),
        new FieldNode((DataFilterLabel)429, new DbField[] { (DataField)779 })
    });

    /// <summary>
    /// Rooted on the same (DbTable)8 as the items tree, so GetFromClause treats the two trees alike
    /// and either one brings in the same join. None of its children pass a caption string.
    /// </summary>
    private readonly FieldNode itemPrices = new FieldNode(Translator.GetString(StringResolver.GetString(-869283989)), (DbTable)8, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)21, new DbField[] { (DataField)91 }),
        new FieldNode((DataFilterLabel)22, new DbField[] { (DataField)92 }),
        new FieldNode((DataFilterLabel)24, new DbField[] { (DataField)93 }),
        new FieldNode((DataFilterLabel)25, new DbField[] { (DataField)94 }),
        new FieldNode((DataFilterLabel)26, new DbField[] { (DataField)95 }),
        new FieldNode((DataFilterLabel)27, new DbField[] { (DataField)96 }),
        new FieldNode((DataFilterLabel)28, new DbField[] { (DataField)97 }),
        new FieldNode((DataFilterLabel)29, new DbField[] { (DataField)98 }),
        new FieldNode((DataFilterLabel)30, new DbField[] { (DataField)99 }),
        new FieldNode((DataFilterLabel)31, new DbField[] { (DataField)100 }),
        new FieldNode((DataFilterLabel)32, new DbField[] { (DataField)101 }),
        new FieldNode((DataFilterLabel)33, new DbField[] { (DataField)102 }),
        new FieldNode((DataFilterLabel)42, new DbField[] { (DataField)115 })
    });

    /// <summary>
    /// Labels 14 and 15 each carry three fields. FindNodeForSettings matches them only against
    /// settings that hold those three fields in that order, and GetSelectColumns emits one column
    /// per field. The children on (DbTable)9 join onto 8. Fields 189 and 194 are computed under the
    /// SQL provider and grouped by alias.
    /// </summary>
    private readonly FieldNode items = new FieldNode(Translator.GetString(StringResolver.GetString(-869283971)), (DbTable)8, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)12, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)78 }),
        new FieldNode((DataFilterLabel)13, new DbField[] { (DataField)79 }),
        new FieldNode((DataFilterLabel)14, Translator.GetString(StringResolver.GetString(-869284024)), new DbField[] { (DataField)80, (DataField)81, (DataField)82 }),
        new FieldNode((DataFilterLabel)15, Translator.GetString(StringResolver.GetString(-869284025)), new DbField[] { (DataField)83, (DataField)84, (DataField)85 }),
        new FieldNode((DataFilterLabel)16, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)86 }),
        new FieldNode((DataFilterLabel)17, Translator.GetString(StringResolver.GetString(-869283892)), new DbField[] { (DataField)87 }),
        new FieldNode((DataFilterLabel)18, new DbField[] { (DataField)88 }),
        new FieldNode((DataFilterLabel)19, new DbField[] { (DataField)89 }),
        new FieldNode((DataFilterLabel)20, new DbField[] { (DataField)90 }),
        new FieldNode((DataFilterLabel)34, new DbField[] { (DataField)103 }),
        new FieldNode((DataFilterLabel)35, new DbField[] { (DataField)104 }),
        new FieldNode((DataFilterLabel)36, new DbField[] { (DataField)105 }),
        new FieldNode((DataFilterLabel)37, new DbField[] { (DataField)106 }),
        new FieldNode((DataFilterLabel)38, new DbField[] { (DataField)110 }),
        new FieldNode((DataFilterLabel)39, new DbField[] { (DataField)111 }),
        new FieldNode((DataFilterLabel)40, new DbField[] { (DataField)113 }),
        new FieldNode((DataFilterLabel)41, new DbField[] { (DataField)114 }),
        new FieldNode((DataFilterLabel)62, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)182 }, (DbTable)9, new FieldNode[0]),
        new FieldNode((DataFilterLabel)63, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)183 }, (DbTable)9, new FieldNode[0]),
        new FieldNode((DataFilterLabel)69, new DbField[] { (DataField)189 }),
        new FieldNode((DataFilterLabel)71, new DbField[] { (DataField)194 })
    });

    /// <summary>
    /// Rooted on (DbTable)40, which is joined only onto 17; the children on (DbTable)41 join onto
    /// 40. Field 482 on the last child is a computed tag field that is also grouped by alias.
    /// </summary>
    private readonly FieldNode operationUsers = new FieldNode(Translator.GetString(StringResolver.GetString(-869284009)), (DbTable)40, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)400, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)469 }),
        new FieldNode((DataFilterLabel)401, new DbField[] { (DataField)470 }),
        new FieldNode((DataFilterLabel)402, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)471 }),
        new FieldNode((DataFilterLabel)403, Translator.GetString(StringResolver.GetString(-869283892)), new DbField[] { (DataField)472 }),
        new FieldNode((DataFilterLabel)404, new DbField[] { (DataField)473 }),
        new FieldNode((DataFilterLabel)405, new DbField[] { (DataField)476 }),
        new FieldNode((DataFilterLabel)406, new DbField[] { (DataField)477 }),
        new FieldNode((DataFilterLabel)408, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)479 }, (DbTable)41, new FieldNode[0]),
        new FieldNode((DataFilterLabel)409, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)480 }, (DbTable)41, new FieldNode[0]),
        new FieldNode((DataFilterLabel)411, new DbField[] { (DataField)482 })
    });

    /// <summary>
    /// Same shape as operationUsers, but on tables 38 and 39, with field 500 as its computed tag
    /// field.
    /// </summary>
    private readonly FieldNode operationOperators = new FieldNode(Translator.GetString(StringResolver.GetString(-869284676)), (DbTable)38, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)413, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)487 }),
        new FieldNode((DataFilterLabel)414, new DbField[] { (DataField)488 }),
        new FieldNode((DataFilterLabel)415, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)489 }),
        new FieldNode((DataFilterLabel)416, Translator.GetString(StringResolver.GetString(-869283892)), new DbField[] { (DataField)490 }),
        new FieldNode((DataFilterLabel)417, new DbField[] { (DataField)491 }),
        new FieldNode((DataFilterLabel)418, new DbField[] { (DataField)494 }),
        new FieldNode((DataFilterLabel)419, new DbField[] { (DataField)495 }),
        new FieldNode((DataFilterLabel)421, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)497 }, (DbTable)39, new FieldNode[0]),
        new FieldNode((DataFilterLabel)422, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)498 }, (DbTable)39, new FieldNode[0]),
        new FieldNode((DataFilterLabel)424, new DbField[] { (DataField)500 })
    });

    /// <summary>
    /// Reuses labels 88 to 99 of the locations tree over its own fields 505 to 515.
    /// FindNodeForSettings matches by fields only, so a saved column for one of these resolves to
    /// this tree and not to locations. Rooted on (DbTable)42, which is joined onto 17, with
    /// (DbTable)43 children joined onto 42.
    /// </summary>
    private readonly FieldNode operationLocations = new FieldNode(Translator.GetString(StringResolver.GetString(-869284709)), (DbTable)42, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)88, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)505 }),
        new FieldNode((DataFilterLabel)89, Translator.GetString(StringResolver.GetString(-869282044)), new DbField[] { (DataField)506 }),
        new FieldNode((DataFilterLabel)90, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)507 }),
        new FieldNode((DataFilterLabel)93, Translator.GetString(StringResolver.GetString(-869284346)), new DbField[] { (DataField)508 }),
        new FieldNode((DataFilterLabel)91, Translator.GetString(StringResolver.GetString(-869284247)), new DbField[] { (DataField)509 }),
        new FieldNode((DataFilterLabel)92, Translator.GetString(StringResolver.GetString(-869284251)), new DbField[] { (DataField)510 }),
        new FieldNode((DataFilterLabel)94, Translator.GetString(StringResolver.GetString(-869284237)), new DbField[] { (DataField)512 }),
        new FieldNode((DataFilterLabel)98, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)514 }, (DbTable)43, new FieldNode[0]),
        new FieldNode((DataFilterLabel)99, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)515 }, (DbTable)43, new FieldNode[0])
    });

    /// <summary>
    /// Rooted on (DbTable)18. The captions of labels 150 and 151 depend on UseSalesTaxInsteadOfVAT
    /// at construction time. Fields 298, 314 and 317 are computed by provider methods in
    /// GetSelectColumns. Fields 359 to 368 and 373 to 379 are grouped by alias. Labels are not in
    /// ascending order, and the listed order is what AssignIndexes numbers.
    /// </summary>
    private readonly FieldNode operationDetails = new FieldNode(Translator.GetString(StringResolver.GetString(-869284609)), (DbTable)18, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)135, new DbField[] { (DataField)288 }),
        new FieldNode((DataFilterLabel)138, new DbField[] { (DataField)293 }),
        new FieldNode((DataFilterLabel)140, new DbField[] { (DataField)297 }),
        new FieldNode((DataFilterLabel)141, new DbField[] { (DataField)335 }),
        new FieldNode((DataFilterLabel)158, new DbField[] { (DataField)336 }),
        new FieldNode((DataFilterLabel)159, Translator.GetString(StringResolver.GetString(-869284666)), new DbField[] { (DataField)337 }),
        new FieldNode((DataFilterLabel)142, new DbField[] { (DataField)298 }),
        new FieldNode((DataFilterLabel)143, new DbField[] { (DataField)299 }),
        new FieldNode((DataFilterLabel)144, new DbField[] { (DataField)300 }),
        new FieldNode((DataFilterLabel)145, new DbField[] { (DataField)301 }),
        new FieldNode((DataFilterLabel)146, new DbField[] { (DataField)302 }),
        new FieldNode((DataFilterLabel)147, new DbField[] { (DataField)321 }),
        new FieldNode((DataFilterLabel)148, new DbField[] { (DataField)322 }),
        new FieldNode((DataFilterLabel)149, new DbField[] { (DataField)330 }),
        new FieldNode((DataFilterLabel)150, BusinessDomain.AppConfiguration.UseSalesTaxInsteadOfVAT ?
            Translator.GetString(StringResolver.GetString(-869284802)) :
            Translator.GetString(StringResolver.GetString(-869284818)), new DbField[] { (DataField)308 }),
        new FieldNode((DataFilterLabel)151, BusinessDomain.AppConfiguration.UseSalesTaxInsteadOfVAT ?
            Translator.GetString(StringResolver.GetString(-869284847)) :
            Translator.GetString(StringResolver.GetString(-869284850)), new DbField[] { (DataField)309 }),
        new FieldNode((DataFilterLabel)152, new DbField[] { (DataField)310 }),
        new FieldNode((DataFilterLabel)153, new DbField[] { (DataField)312 }),
        new FieldNode((DataFilterLabel)154, new DbField[] { (DataField)315 }),
        new FieldNode((DataFilterLabel)155, new DbField[] { (DataField)307 }),
        new FieldNode((DataFilterLabel)156, new DbField[] { (DataField)313 }),
        new FieldNode((DataFilterLabel)157, new DbField[] { (DataField)314 }),
        new FieldNode((DataFilterLabel)160, new DbField[] { (DataField)320 }),
        new FieldNode((DataFilterLabel)161, new DbField[] { (DataField)316 }),
        new FieldNode((DataFilterLabel)162, new DbField[] { (DataField)317 }),
        new FieldNode((DataFilterLabel)163, new DbField[] { (DataField)318 }),
        new FieldNode((DataFilterLabel)164, new DbField[] { (DataField)319 }),
        new FieldNode((DataFilterLabel)121, new DbField[] { (DataField)275 }),
        new FieldNode((DataFilterLabel)165, new DbField[] { (DataField)328 }),
        new FieldNode((DataFilterLabel)167, new DbField[] { (DataField)325 }),
        new FieldNode((DataFilterLabel)179, new DbField[] { (DataField)359 }),
        new FieldNode((DataFilterLabel)180, new DbField[] { (DataField)360 }),
        new FieldNode((DataFilterLabel)181, new DbField[] { (DataField)361 }),
        new FieldNode((DataFilterLabel)182, new DbField[] { (DataField)362 }),
        new FieldNode((DataFilterLabel)183, new DbField[] { (DataField)363 }),
        new FieldNode((DataFilterLabel)184, new DbField[] { (DataField)364 }),
        new FieldNode((DataFilterLabel)185, new DbField[] { (DataField)365 }),
        new FieldNode((DataFilterLabel)186, new DbField[] { (DataField)366 }),
        new FieldNode((DataFilterLabel)187, new DbField[] { (DataField)367 }),
        new FieldNode((DataFilterLabel)188, new DbField[] { (DataField)368 }),
        new FieldNode((DataFilterLabel)189, new DbField[] { (DataField)373 }),
        new FieldNode((DataFilterLabel)190, new DbField[] { (DataField)374 }),
        new FieldNode((DataFilterLabel)191, new DbField[] { (DataField)375 }),
        new FieldNode((DataFilterLabel)192, new DbField[] { (DataField)376 }),
        new FieldNode((DataFilterLabel)193, new DbField[] { (DataField)378 }),
        new FieldNode((DataFilterLabel)194, new DbField[] { (DataField)379 })
    });

    /// <summary>
    /// Rooted on (DbTable)17. Selecting field 341 makes GetFromClause enclose the whole clause
    /// together with a tag query. Fields 347 to 356 are grouped by alias. sourceOperations takes
    /// fields 258 and 257, belonging to the second and first children, as its data fields.
    /// </summary>
    private readonly FieldNode operations = new FieldNode(Translator.GetString(StringResolver.GetString(-869284764)), (DbTable)17, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)114, Translator.GetString(StringResolver.GetString(-869284748)), new DbField[] { (DataField)257 }),
        new FieldNode((DataFilterLabel)115, new DbField[] { (DataField)258 }),
        new FieldNode((DataFilterLabel)116, new DbField[] { (DataField)276 }),
        new FieldNode((DataFilterLabel)117, new DbField[] { (DataField)277 }),
        new FieldNode((DataFilterLabel)118, new DbField[] { (DataField)272 }),
        new FieldNode((DataFilterLabel)119, new DbField[] { (DataField)273 }),
        new FieldNode((DataFilterLabel)120, new DbField[] { (DataField)274 }),
        new FieldNode((DataFilterLabel)122, new DbField[] { (DataField)278 }),
        new FieldNode((DataFilterLabel)123, new DbField[] { (DataField)279 }),
        new FieldNode((DataFilterLabel)125, new DbField[] { (DataField)280 }),
        new FieldNode((DataFilterLabel)126, new DbField[] { (DataField)281 }),
        new FieldNode((DataFilterLabel)127, new DbField[] { (DataField)282 }),
        new FieldNode((DataFilterLabel)128, new DbField[] { (DataField)283 }),
        new FieldNode((DataFilterLabel)130, new DbField[] { (DataField)285 }),
        new FieldNode((DataFilterLabel)131, new DbField[] { (DataField)341 }),
        new FieldNode((DataFilterLabel)169, new DbField[] { (DataField)347 }),
        new FieldNode((DataFilterLabel)170, new DbField[] { (DataField)348 }),
        new FieldNode((DataFilterLabel)171, new DbField[] { (DataField)349 }),
        new FieldNode((DataFilterLabel)172, new DbField[] { (DataField)350 }),
        new FieldNode((DataFilterLabel)173, new DbField[] { (DataField)351 }),
        new FieldNode((DataFilterLabel)174, new DbField[] { (DataField)352 }),
        new FieldNode((DataFilterLabel)175, new DbField[] { (DataField)353 }),
        new FieldNode((DataFilterLabel)176, new DbField[] { (DataField)354 }),
        new FieldNode((DataFilterLabel)177, new DbField[] { (DataField)355 }),
        new FieldNode((DataFilterLabel)178, new DbField[] { (DataField)356 }),
        new FieldNode((DataFilterLabel)133, new DbField[] { (DataField)342 }),
        new FieldNode((DataFilterLabel)134, new DbField[] { (DataField)343 })
    });

    /// <summary>
    /// Rooted on (DbTable)2, the first base table GetFromClause checks. Any of 22, 6, 1 or 27 being
    /// present replaces the starting string it sets.
    /// </summary>
    private readonly FieldNode cashEntries = new FieldNode(Translator.GetString(StringResolver.GetString(-869284785)), (DbTable)2, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)4, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)5 }),
        new FieldNode((DataFilterLabel)5, new DbField[] { (DataField)6 }),
        new FieldNode((DataFilterLabel)6, new DbField[] { (DataField)7 }),
        new FieldNode((DataFilterLabel)7, new DbField[] { (DataField)8 }),
        new FieldNode((DataFilterLabel)8, new DbField[] { (DataField)9 }),
        new FieldNode((DataFilterLabel)9, new DbField[] { (DataField)10 }),
        new FieldNode((DataFilterLabel)10, new DbField[] { (DataField)12 })
    });

    /// <summary>
    /// Rooted on (DbTable)24, which GetFromClause joins onto 22, or else onto 6. It starts the
    /// clause itself only when the clause is still empty.
    /// </summary>
    private readonly FieldNode paymentTypes = new FieldNode(Translator.GetString(StringResolver.GetString(-869284769)), (DbTable)24, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)367, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)561 }),
        new FieldNode((DataFilterLabel)368, new DbField[] { (DataField)562 }),
        new FieldNode((DataFilterLabel)369, new DbField[] { (DataField)563 }),
        new FieldNode((DataFilterLabel)370, new DbField[] { (DataField)564 })
    });

    /// <summary>
    /// Rooted on (DbTable)22. The children from label 351 on pass (DbTable)24 before their fields.
    /// GetTables picks up such a node's own table, so choosing one of them lets GetFromClause join
    /// table 24 onto 22.
    /// </summary>
    private readonly FieldNode payments = new FieldNode(Translator.GetString(StringResolver.GetString(-869284445)), (DbTable)22, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)331, new DbField[] { (DataField)516 }),
        new FieldNode((DataFilterLabel)332, new DbField[] { (DataField)517 }),
        new FieldNode((DataFilterLabel)333, new DbField[] { (DataField)518 }),
        new FieldNode((DataFilterLabel)335, new DbField[] { (DataField)520 }),
        new FieldNode((DataFilterLabel)336, new DbField[] { (DataField)521 }),
        new FieldNode((DataFilterLabel)337, new DbField[] { (DataField)522 }),
        new FieldNode((DataFilterLabel)339, new DbField[] { (DataField)525 }),
        new FieldNode((DataFilterLabel)340, new DbField[] { (DataField)526 }),
        new FieldNode((DataFilterLabel)341, new DbField[] { (DataField)528 }),
        new FieldNode((DataFilterLabel)342, new DbField[] { (DataField)529 }),
        new FieldNode((DataFilterLabel)343, new DbField[] { (DataField)530 }),
        new FieldNode((DataFilterLabel)345, new DbField[] { (DataField)532 }),
        new FieldNode((DataFilterLabel)349, new DbField[] { (DataField)538 }),
        new FieldNode((DataFilterLabel)350, new DbField[] { (DataField)539 }),
        new FieldNode((DataFilterLabel)351, (DbTable)24, new DbField[] { (DataField)540 }),
        new FieldNode((DataFilterLabel)352, (DbTable)24, new DbField[] { (DataField)541 }),
        new FieldNode((DataFilterLabel)353, (DbTable)24, new DbField[] { (DataField)542 }),
        new FieldNode((DataFilterLabel)354, (DbTable)24, new DbField[] { (DataField)543 }),
        new FieldNode((DataFilterLabel)356, (DbTable)24, new DbField[] { (DataField)544 }),
        new FieldNode((DataFilterLabel)357, (DbTable)24, new DbField[] { (DataField)545 }),
        new FieldNode((DataFilterLabel)358, (DbTable)24, new DbField[] { (DataField)546 }),
        new FieldNode((DataFilterLabel)359, (DbTable)24, new DbField[] { (DataField)547 }),
        new FieldNode((DataFilterLabel)360, (DbTable)24, new DbField[] { (DataField)548 }),
        new FieldNode((DataFilterLabel)361, (DbTable)24, new DbField[] { (DataField)549 }),
        new FieldNode((DataFilterLabel)362, (DbTable)24, new DbField[] { (DataField)550 }),
        new FieldNode((DataFilterLabel)363, (DbTable)24, new DbField[] { (DataField)551 }),
        new FieldNode((DataFilterLabel)364, (DbTable)24, new DbField[] { (DataField)552 }),
        new FieldNode((DataFilterLabel)365, (DbTable)24, new DbField[] { (DataField)553 }),
        new FieldNode((DataFilterLabel)366, (DbTable)24, new DbField[] { (DataField)554 })
    });

    /// <summary>
    /// Rooted on (DbTable)44, which has a template of its own when both 6 and 17 are present; the
    /// (DbTable)45 children join onto 44. The last child reuses label 247 from the partners tree
    /// and carries the computed tag field 910.
    /// </summary>
    private readonly FieldNode turnoverPartners = new FieldNode(Translator.GetString(StringResolver.GetString(-869284430)), (DbTable)44, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)483, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)862 }),
        new FieldNode((DataFilterLabel)484, new DbField[] { (DataField)863 }),
        new FieldNode((DataFilterLabel)485, Translator.GetString(StringResolver.GetString(-869283444)), new DbField[] { (DataField)864 }),
        new FieldNode((DataFilterLabel)486, Translator.GetString(StringResolver.GetString(-869284346)), new DbField[] { (DataField)865 }),
        new FieldNode((DataFilterLabel)487, new DbField[] { (DataField)866 }),
        new FieldNode((DataFilterLabel)488, new DbField[] { (DataField)867 }),
        new FieldNode((DataFilterLabel)489, new DbField[] { (DataField)868 }),
        new FieldNode((DataFilterLabel)490, new DbField[] { (DataField)869 }),
        new FieldNode((DataFilterLabel)491, new DbField[] { (DataField)870 }),
        new FieldNode((DataFilterLabel)492, new DbField[] { (DataField)871 }),
        new FieldNode((DataFilterLabel)493, new DbField[] { (DataField)872 }),
        new FieldNode((DataFilterLabel)494, new DbField[] { (DataField)873 }),
        new FieldNode((DataFilterLabel)495, new DbField[] { (DataField)874 }),
        new FieldNode((DataFilterLabel)496, new DbField[] { (DataField)875 }),
        new FieldNode((DataFilterLabel)497, new DbField[] { (DataField)876 }),
        new FieldNode((DataFilterLabel)498, new DbField[] { (DataField)877 }),
        new FieldNode((DataFilterLabel)499, new DbField[] { (DataField)878 }),
        new FieldNode((DataFilterLabel)500, new DbField[] { (DataField)879 }),
        new FieldNode((DataFilterLabel)501, new DbField[] { (DataField)880 }),
        new FieldNode((DataFilterLabel)502, new DbField[] { (DataField)881 }),
        new FieldNode((DataFilterLabel)503, new DbField[] { (DataField)882 }),
        new FieldNode((DataFilterLabel)504, new DbField[] { (DataField)883 }),
        new FieldNode((DataFilterLabel)505, new DbField[] { (DataField)884 }),
        new FieldNode((DataFilterLabel)506, new DbField[] { (DataField)885 }),
        new FieldNode((DataFilterLabel)507, new DbField[] { (DataField)886 }),
        new FieldNode((DataFilterLabel)508, new DbField[] { (DataField)887 }),
        new FieldNode((DataFilterLabel)509, new DbField[] { (DataField)888 }),
        new FieldNode((DataFilterLabel)510, new DbField[] { (DataField)891 }),
        new FieldNode((DataFilterLabel)511, new DbField[] { (DataField)892 }),
        new FieldNode((DataFilterLabel)512, new DbField[] { (DataField)893 }),
        new FieldNode((DataFilterLabel)513, new DbField[] { (DataField)894 }),
        new FieldNode((DataFilterLabel)514, new DbField[] { (DataField)898 }),
        new FieldNode((DataFilterLabel)515, new DbField[] { (DataField)901 }),
        new FieldNode((DataFilterLabel)516, new DbField[] { (DataField)902 }),
        new FieldNode((DataFilterLabel)517, new DbField[] { (DataField)904 }),
        new FieldNode((DataFilterLabel)519, Translator.GetString(StringResolver.GetString(-869284283)), new DbField[] { (DataField)907 }, (DbTable)45, new FieldNode[0]),
        new FieldNode((DataFilterLabel)520, Translator.GetString(StringResolver.GetString(-869284266)), new DbField[] { (DataField)908 }, (DbTable)45, new FieldNode[0]),
        new FieldNode((DataFilterLabel)247, new DbField[] { (DataField)910 })
    });

    /// <summary>
    /// Rooted on (DbTable)6, which is a base table and an anchor for the 24, 17 and 44 joins. Its
    /// last child lists field 67 after 74, and AssignIndexes numbers children in that listed order.
    /// </summary>
    private readonly FieldNode turnover = new FieldNode(Translator.GetString(StringResolver.GetString(-869284452)), (DbTable)6, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)72, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)58 }),
        new FieldNode((DataFilterLabel)73, new DbField[] { (DataField)59 }),
        new FieldNode((DataFilterLabel)74, new DbField[] { (DataField)60 }),
        new FieldNode((DataFilterLabel)75, new DbField[] { (DataField)61 }),
        new FieldNode((DataFilterLabel)76, new DbField[] { (DataField)63 }),
        new FieldNode((DataFilterLabel)77, new DbField[] { (DataField)64 }),
        new FieldNode((DataFilterLabel)78, new DbField[] { (DataField)65 }),
        new FieldNode((DataFilterLabel)79, new DbField[] { (DataField)66 }),
        new FieldNode((DataFilterLabel)80, new DbField[] { (DataField)68 }),
        new FieldNode((DataFilterLabel)81, new DbField[] { (DataField)69 }),
        new FieldNode((DataFilterLabel)82, new DbField[] { (DataField)70 }),
        new FieldNode((DataFilterLabel)83, new DbField[] { (DataField)71 }),
        new FieldNode((DataFilterLabel)84, new DbField[] { (DataField)72 }),
        new FieldNode((DataFilterLabel)85, new DbField[] { (DataField)73 }),
        new FieldNode((DataFilterLabel)86, new DbField[] { (DataField)74 }),
        new FieldNode((DataFilterLabel)87, new DbField[] { (DataField)67 })
    });

    /// <summary>
    /// Rooted on (DbTable)1, which GetFromClause checks as a base table after 2, 22 and 6. The
    /// third child carries field 4 and the fourth carries field 3.
    /// </summary>
    private readonly FieldNode applicationLog = new FieldNode(Translator.GetString(StringResolver.GetString(-869284372)), (DbTable)1, new FieldNode[]
    {
        new FieldNode((DataFilterLabel)0, Translator.GetString(StringResolver.GetString(-869284340)), new DbField[] { (DataField)0 }),
        new FieldNode((DataFilterLabel)1, new DbField[] { (DataField)1 }),
        new FieldNode((DataFilterLabel)2, new DbField[] { (DataField)4 }),
        new FieldNode((DataFilterLabel)3, new DbField[] { (DataField)3 })
    });

    /// <summary>
    /// Wraps each tree in a FieldsSource, creating sources with no dependencies first, because each
    /// array passed to a FieldsSource constructor is read from fields that stay null until
    /// assigned. Some sources also receive data fields through SetDataFields and a caption through
    /// SetCaption; the rest are left as FieldsSource creates them. The constructor ends by filling
    /// Fields and Sources and numbering the children.
    /// </summary>
    public ReportFieldCatalog()
    {
        // Sources with no dependencies pass an empty array rather than null.
        sourceItemPrices = new FieldsSource(itemPrices, new FieldsSource[0]);

        sourceVatGroups = new FieldsSource(vatGroups, new FieldsSource[0]);
        // Each single-field SetDataFields call here names the field of its tree's first child, as
        // 776 is for vatGroups. Payments and operations are the only sources given two fields.
        sourceVatGroups.SetDataFields(new DataField[] { (DataField)776 });
        sourceVatGroups.SetCaption(StringResolver.GetString(-869284366));

        sourceLots = new FieldsSource(lots, new FieldsSource[0]);

        // Needs sourceItemPrices and sourceVatGroups to be assigned above.
        sourceItems = new FieldsSource(items, new FieldsSource[] { sourceItemPrices, sourceVatGroups });
        sourceItems.SetDataFields(new DataField[] { (DataField)78 });
        sourceItems.SetCaption(StringResolver.GetString(-869284387));

        sourceUsers = new FieldsSource(users, new FieldsSource[0]);
        sourceUsers.SetDataFields(new DataField[] { (DataField)726 });
        sourceUsers.SetCaption(StringResolver.GetString(-869284571));

        sourceLocations = new FieldsSource(locations, new FieldsSource[0]);
        sourceLocations.SetDataFields(new DataField[] { (DataField)208 });
        sourceLocations.SetCaption(StringResolver.GetString(-869284596));

        // sourceRelatedPartners, sourceDetailPartners, sourcePartners and sourceTurnoverPartners
        // all get the same caption id.
        sourceRelatedPartners = new FieldsSource(relatedPartners, new FieldsSource[0]);
        sourceRelatedPartners.SetDataFields(new DataField[] { (DataField)915 });
        sourceRelatedPartners.SetCaption(StringResolver.GetString(-869284585));

        sourceDetailPartners = new FieldsSource(detailPartners, new FieldsSource[0]);
        sourceDetailPartners.SetDataFields(new DataField[] { (DataField)968 });
        sourceDetailPartners.SetCaption(StringResolver.GetString(-869284585));

        // Needs sourceRelatedPartners, which is assigned just above.
        sourcePartners = new FieldsSource(partners, new FieldsSource[] { sourceRelatedPartners });
        sourcePartners.SetDataFields(new DataField[] { (DataField)581 });
        sourcePartners.SetCaption(StringResolver.GetString(-869284585));

        sourceRelatedLocations = new FieldsSource(relatedLocations, new FieldsSource[0]);
        sourceRelatedLocations.SetDataFields(new DataField[] { (DataField)1021 });
        sourceRelatedLocations.SetCaption(StringResolver.GetString(-869284495));

        // sourceApplicationLog, sourceCashEntries and sourceStock get no data fields or caption
        // here. sourceApplicationLog needs sourceUsers, and sourceCashEntries needs sourceUsers
        // and sourceLocations.
        sourceApplicationLog = new FieldsSource(applicationLog, new FieldsSource[] { sourceUsers });
        sourceCashEntries = new FieldsSource(cashEntries, new FieldsSource[] { sourceUsers, sourceLocations });
        // Needs sourceItems, sourceLocations and sourceLots.
        sourceStock = new FieldsSource(stock, new FieldsSource[] { sourceItems, sourceLocations, sourceLots });

        sourcePaymentTypes = new FieldsSource(paymentTypes, new FieldsSource[0]);
        sourcePaymentTypes.SetDataFields(new DataField[] { (DataField)561 });

        // References five sources already assigned above, sourceRelatedLocations among them. Its
        // two data fields belong to the second and third children of the payments tree.
        sourcePayments = new FieldsSource(payments, new FieldsSource[] { sourceLocations, sourceUsers, sourcePartners, sourcePaymentTypes, sourceRelatedLocations });
        sourcePayments.SetDataFields(new DataField[] { (DataField)517, (DataField)518 });

        // The user, operator and location sources on the operation side reuse the caption ids of
        // sourceUsers and sourceLocations.
        sourceOperationUsers = new FieldsSource(operationUsers, new FieldsSource[0]);
        sourceOperationUsers.SetDataFields(new DataField[] { (DataField)469 });
        sourceOperationUsers.SetCaption(StringResolver.GetString(-869284571));

        sourceOperationOperators = new FieldsSource(operationOperators, new FieldsSource[0]);
        sourceOperationOperators.SetDataFields(new DataField[] { (DataField)487 });
        sourceOperationOperators.SetCaption(StringResolver.GetString(-869284571));

        sourceOperationLocations = new FieldsSource(operationLocations, new FieldsSource[0]);
        sourceOperationLocations.SetDataFields(new DataField[] { (DataField)505 });
        sourceOperationLocations.SetCaption(StringResolver.GetString(-869284596));

        // Needs sourceItems, sourceLots and sourceDetailPartners.
        sourceOperationDetails = new FieldsSource(operationDetails, new FieldsSource[] { sourceItems, sourceLots, sourceDetailPartners });

        // Depends on seven sources, including sourceOperationDetails, so it must come after all of
        // them. Its data fields are 258 then 257.
        sourceOperations = new FieldsSource(operations, new FieldsSource[] { sourceLocations, sourcePartners, sourceOperationLocations, sourceOperationOperators, sourceOperationUsers, sourceOperationDetails, sourceRelatedLocations });
        sourceOperations.SetDataFields(new DataField[] { (DataField)258, (DataField)257 });

        sourceTurnoverPartners = new FieldsSource(turnoverPartners, new FieldsSource[0]);
        sourceTurnoverPartners.SetDataFields(new DataField[] { (DataField)862 });
        sourceTurnoverPartners.SetCaption(StringResolver.GetString(-869284585));

        // Built last because it depends on sourceOperations.
        sourceTurnover = new FieldsSource(turnover, new FieldsSource[] { sourceOperations, sourcePaymentTypes, sourceTurnoverPartners });

        // Holds every tree; Fields explains how this order is used.
        Fields = new List<FieldNode>
        {
            locations,
            relatedPartners,
            detailPartners,
            partners,
            users,
            lots,
            stock,
            vatGroups,
            itemPrices,
            items,
            operationUsers,
            operationOperators,
            operationLocations,
            operationDetails,
            operations,
            cashEntries,
            turnover,
            turnoverPartners,
            payments,
            paymentTypes,
            applicationLog,
            relatedLocations
        };

        // This order fixes the numbering that AssignIndexes applies next.
        Sources = new List<FieldsSource>
        {
            sourceLocations,
            sourceRelatedPartners,
            sourceDetailPartners,
            sourcePartners,
            sourceUsers,
            sourceItems,
            sourceItemPrices,
            sourceLots,
            sourceStock,
            sourceVatGroups,
            sourceOperations,
            sourceOperationOperators,
            sourceOperationUsers,
            sourceOperationLocations,
            sourceOperationDetails,
            sourceCashEntries,
            sourceTurnover,
            sourceTurnoverPartners,
            sourcePayments,
            sourcePaymentTypes,
            sourceApplicationLog,
            sourceRelatedLocations
        };

        // Must run after Sources is assigned, since it walks that list.
        AssignIndexes();
    }

    /// <summary>
    /// Numbers the direct children of every source's root with one running counter, going through
    /// Sources in order and then through each root's children in order; nested children are not
    /// visited. If the first source's root has 10 children, they get 0 to 9, and the next source's
    /// children start at 10. Calling it again renumbers from zero and overwrites whatever index
    /// each node's settings currently hold.
    /// </summary>
    public void AssignIndexes()
    {
        int index = 0;
        foreach (FieldsSource source in Sources)
            foreach (FieldNode node in source.GetRootNode().Children)
                node.GetSettings().Index = index++;
    }

    /// <summary>
    /// Makes a deep copy of Sources through a BinaryFormatter round trip in memory, so callers get
    /// a separate object graph they can change without touching this catalog. The whole list is
    /// serialized in one call, so a source referenced by several others is still a single shared
    /// object in the copy. Every object reachable from the sources must be serializable, or
    /// Serialize throws.
    /// </summary>
    public List<FieldsSource> CloneSources()
    {
        BinaryFormatter formatter = new BinaryFormatter();
        using (MemoryStream stream = new MemoryStream())
        {
            formatter.Serialize(stream, Sources);
            // Serialize leaves the stream positioned at its end, so it must be rewound before
            // Deserialize can read from the start.
            stream.Position = 0;
            return (List<FieldsSource>)formatter.Deserialize(stream);
        }
    }

    /// <summary>
    /// Depth-first search for the node whose field array equals settings.Fields element by element
    /// and in order. A node's children are searched before the node itself, so a matching
    /// descendant wins over its ancestor, and the first match in list order ends the search. A null
    /// list means the catalog's Fields. On a match, the settings and the node are merged: the index
    /// moves from whichever side has one, the label and aggregation permissions come from the node,
    /// and the merged settings are then handed to the node.
    /// </summary>
    private FieldNode FindNodeForSettings(ColumnSettings settings, List<FieldNode> nodes)
    {
        DbField[] fields = settings.Fields;
        if (nodes == null)
            nodes = Fields;

        foreach (FieldNode node in nodes)
        {
            FieldNode childMatch = FindNodeForSettings(settings, node.Children);
            if (childMatch != null)
                return childMatch;

            ColumnSettings nodeSettings = node.GetSettings();
            DbField[] nodeFields = nodeSettings.Fields;
            // Length is checked first so the element loop cannot run past the end of the shorter
            // array. For example, settings with the fields {80, 81, 82} skip every single-field
            // node here.
            if (nodeFields.Length != fields.Length)
                continue;

            // Element-wise comparison that stops at the first difference. Order counts, so {81,
            // 80, 82} would not match a node declared with {80, 81, 82}.
            bool matches = true;
            for (int i = 0; i < nodeFields.Length && matches; i++)
                if (nodeFields[i] != fields[i])
                    matches = false;

            if (!matches)
                continue;

            // Settings without an index adopt the node's index, which is the number AssignIndexes
            // gave it. Settings that carry an index overwrite the node's, so a saved column order
            // survives the lookup. If both are null, both stay null.
            if (!settings.Index.HasValue)
                settings.Index = nodeSettings.Index;
            else
                nodeSettings.Index = settings.Index;

            // The catalog's label and permission flags replace the saved ones. The saved
            // aggregation is kept unless the node fixes it with ConstantAggregation, in which case
            // the node's aggregation is copied as well.
            settings.Label = nodeSettings.Label;
            settings.ConstantAggregation = nodeSettings.ConstantAggregation;
            if (settings.ConstantAggregation)
                settings.Aggregation = nodeSettings.Aggregation;
            settings.AllowNumericAggregation = nodeSettings.AllowNumericAggregation;
            settings.AllowIdentityAggregation = nodeSettings.AllowIdentityAggregation;
            settings.AllowComparisonAggregation = nodeSettings.AllowComparisonAggregation;
            node.SetSettings(settings);
            return node;
        }

        // No node at this level or below matched.
        return null;
    }

    /// <summary>
    /// Finds a single source to drive a query over the given nodes. Each node claims the first
    /// unused source whose root lists it as a direct child, and a parentless source found this way
    /// is returned at once. Otherwise the claimed sources are pruned, round after round, of those
    /// that have a selected parent. The first survivor is returned, or null.
    /// </summary>
    public FieldsSource FindFirstSourceForNodes(IEnumerable<FieldNode> nodes, IEnumerable<FieldsSource> sources)
    {
        // Works on a copy, so the removals below leave the caller's sequence unchanged.
        List<FieldsSource> remaining = sources.ToList();
        List<FieldsSource> selected = new List<FieldsSource>();

        foreach (FieldNode node in nodes)
        {
            foreach (FieldsSource source in remaining)
            {
                // Compares with == and looks only at the root's direct children, so a node nested
                // deeper does not match here. A node that no remaining source lists is passed
                // over.
                if (!source.GetRootNode().Children.Any(child => child == node))
                    continue;

                // A source with no parents ends the whole search immediately, even if later nodes
                // belong to other sources.
                if (source.GetParents().Count == 0)
                    return source;

                // Removing from remaining while the foreach over it is live works only because of
                // the break right after it: a List<T> enumerator throws on the next MoveNext once
                // the list has changed. The removal also stops a later node from claiming the same
                // source.
                remaining.Remove(source);
                selected.Add(source);
                break;
            }
        }

        // keepSearching is reset on each pass and set only when a source with a selected parent is
        // still named as a parent by another selected source.
        bool keepSearching;
        do
        {
            keepSearching = false;
            // Walks backwards so that RemoveAt(i) does not shift entries still to be visited. A
            // source with no parent in selected is kept. A source with such a parent is dropped
            // once no selected source names it as a parent; until then the pass asks for another
            // round. Example: with selected = [C, B, A], where B's parent is A and C's parent is
            // B, the first pass keeps A, keeps B because C names it, and drops C. The second pass
            // drops B, leaving [A].
            for (int i = selected.Count - 1; i >= 0; i--)
            {
                if (!selected[i].GetParents().Any(parent => selected.Any(s => s == parent)))
                    continue;

                if (selected.Any(s => s.GetParents().Any(parent => parent == selected[i])))
                    keepSearching = true;
                else
                    selected.RemoveAt(i);
            }
        } while (keepSearching);

        // Null when no node matched any source; otherwise the first survivor, in the order the
        // nodes were given.
        return selected.Count < 1 ? null : selected[0];
    }

    /// <summary>
    /// Tries the sources in the given order and returns the first whose root's children contain a
    /// node matching the settings, with that node placed in the out parameter. FindNodeForSettings
    /// merges on a match, so a successful call also changes the settings and the node it finds.
    /// When nothing matches, both the result and node are null.
    /// </summary>
    public FieldsSource FindSourceForSettings(out FieldNode node, ColumnSettings settings, IEnumerable<FieldsSource> sources)
    {
        foreach (FieldsSource source in sources)
        {
            // Starts from the root's children, so the root node itself is never compared.
            node = FindNodeForSettings(settings, source.GetRootNode().Children);
            if (node != null)
                return source;
        }

        node = null;
        return null;
    }

    /// <summary>
    /// Overload for callers that do not need to know which root nodes were added.
    /// </summary>
    public void AddLinkingSources(List<FieldsSource> sources)
    {
        AddLinkingSources(sources, new List<FieldNode>());
    }

    /// <summary>
    /// Extends sources in place with parents that connect the selection. For each source that has
    /// no parent already in the list, at most one of its parents is appended, and that parent's
    /// root node is recorded in addedNodes. The loop re-reads sources.Count on every pass, so
    /// appended parents are visited too and can pull in their own parents, building a chain upward.
    /// </summary>
    public void AddLinkingSources(List<FieldsSource> sources, List<FieldNode> addedNodes)
    {
        for (int i = 0; i < sources.Count; i++)
        {
            FieldsSource source = sources[i];
            // A source already linked through a parent in the list needs nothing added.
            if (sources.Any(s => source.GetParents().Any(parent => parent == s)))
                continue;

            foreach (FieldsSource parent in source.GetParents())
            {
                // A parent that itself has no parents is skipped when the list already holds some
                // parentless source. This step therefore never adds a second parentless source to
                // a list that already has one.
                if (parent.GetParents().Count == 0 &&
                    sources.Any(s => s.GetParents().Count == 0))
                    continue;

                // A parent rooted on (DbTable)27, the table of the stock tree, is skipped when any
                // source in the list is rooted on (DbTable)17, the table of the operations tree.
                // GetValueOrDefault turns a root with no table into the enum's zero value, which
                // matches neither.
                if (parent.GetRootNode().GetTable().GetValueOrDefault() == (DbTable)27 &&
                    sources.Any(s => s.GetRootNode().GetTable().GetValueOrDefault() == (DbTable)17))
                    continue;

                // A parent is kept only if HasAncestorIn or CanReachThrough accepts it. The list
                // handed to CanReachThrough starts with the parent itself.
                if (!parent.HasAncestorIn(sources) &&
                    !parent.CanReachThrough(sources, source, new List<FieldsSource> { parent }))
                    continue;

                // The parent is appended at the end, so the loop reaches it later. The break
                // limits each source to one added parent: the first in GetParents order that
                // passes the checks.
                sources.Add(parent);
                addedNodes.Add(parent.GetRootNode());
                break;
            }
        }
    }

    /// <summary>
    /// Fills a fresh builder from the data provider in three independent passes over the same node
    /// list: select columns, FROM clause and GROUP BY. The passes filter nodes differently.
    /// GetTables does not skip hidden or valueless nodes, so such a node can add a table to the
    /// FROM clause without adding any column.
    /// </summary>
    public static SelectBuilder BuildSelect(List<FieldNode> nodes)
    {
        SelectBuilder select = BusinessDomain.DataAccessProvider.GetSelectBuilder();
        select.SelectClause.AddRange(GetSelectColumns(nodes));
        select.FromClause = GetFromClause(nodes);
        select.GroupByClause = GetGroupByColumns(nodes);
        return select;
    }

    /// <summary>
    /// Builds one column per field of each visible node that has fields. If no column is
    /// aggregated, it then appends hidden key columns from every source used. Under the SQL
    /// DataProvider, some fields get a computed expression with an explicit alias instead of the
    /// helper's plain select.
    /// </summary>
    private static List<SelectColumnInfo> GetSelectColumns(IEnumerable<FieldNode> nodes)
    {
        List<SelectColumnInfo> columns = new List<SelectColumnInfo>();
        // The as cast yields null for any other provider, which sends every field down the plain
        // GetSelect path below.
        Warehouse.Data.SQL.DataProvider sqlProvider = BusinessDomain.DataAccessProvider as Warehouse.Data.SQL.DataProvider;
        Warehouse.Data.SqlHelper helper = BusinessDomain.DataAccessProvider.GetSqlHelper();
        // Set before any column is generated, so every GetSelect call here sees the current
        // VATIncluded setting.
        helper.UseAltNames = BusinessDomain.AppConfiguration.VATIncluded;
        List<DbField> addedFields = new List<DbField>();
        List<FieldsSource> usedSources = new List<FieldsSource>();
        // Becomes true as soon as any visible field has a non-zero aggregation. It decides whether
        // hidden key columns are added at the end.
        bool hasAggregation = false;

        foreach (FieldNode node in nodes)
        {
            // Nodes without fields, and nodes set to AlwaysInvisible, produce no columns, and
            // their sources are not recorded.
            if (node.Value == null || node.GetSettings().Visibility == VisibilityType.AlwaysInvisible)
                continue;

            // Each root source is recorded once, in order of first use, for the hidden key columns
            // added later.
            FieldsSource rootSource = node.GetRootSource();
            if (!usedSources.Contains(rootSource))
                usedSources.Add(rootSource);

            foreach (DbField field in node.Value)
            {
                ColumnSettings settings = node.GetSettings();
                // The settings belong to the node, so every field of a multi-field node shares the
                // same aggregation.
                if (settings.Aggregation != (AggregationType)0)
                    hasAggregation = true;

                if (sqlProvider == null)
                {
                    columns.Add(new SelectColumnInfo(helper.GetSelect(field, settings.Aggregation, true)));
                    addedFields.Add(field);
                    continue;
                }

                string expression;
                switch (field.StrongField)
                {
                    // Fields 189, 194, 652, 963, 910, 250, 767, 482 and 500 sit at or near the end
                    // of the trees above. Their value is computed by the provider's
                    // GetAttachedTagsConcatStatement, or by GetAttachedTagsIdConcatStatement for
                    // 194, using VisibleTagId from the column settings. The 963, 910, 482 and 500
                    // cases pass a third string where the others pass null.
                    case (DataField)189:
                        expression = helper.GetSelect(new DbField(sqlProvider.GetAttachedTagsConcatStatement(
                            StringResolver.GetString(-869284513), StringResolver.GetString(-869270869), null, settings.VisibleTagId)), settings.Aggregation, true);
                        break;
                    case (DataField)194:
                        expression = helper.GetSelect(new DbField(sqlProvider.GetAttachedTagsIdConcatStatement(
                            StringResolver.GetString(-869284513), StringResolver.GetString(-869270869), null, settings.VisibleTagId)), settings.Aggregation, true);
                        break;
                    case (DataField)652:
                        expression = helper.GetSelect(new DbField(sqlProvider.GetAttachedTagsConcatStatement(
                            StringResolver.GetString(-869270860), StringResolver.GetString(-869270909), null, settings.VisibleTagId)), settings.Aggregation, true);
                        break;
                    case (DataField)963:
                        expression = helper.GetSelect(new DbField(sqlProvider.GetAttachedTagsConcatStatement(
                            StringResolver.GetString(-869270860), StringResolver.GetString(-869270909), StringResolver.GetString(-869270893), settings.VisibleTagId)), settings.Aggregation, true);
                        break;
                    case (DataField)910:
                        expression = helper.GetSelect(new DbField(sqlProvider.GetAttachedTagsConcatStatement(
                            StringResolver.GetString(-869270860), StringResolver.GetString(-869270909), StringResolver.GetString(-869270813), settings.VisibleTagId)), settings.Aggregation, true);
                        break;
                    case (DataField)250:
                        expression = helper.GetSelect(new DbField(sqlProvider.GetAttachedTagsConcatStatement(
                            StringResolver.GetString(-869270797), StringResolver.GetString(-869270847), null, settings.VisibleTagId)), settings.Aggregation, true);
                        break;
                    case (DataField)767:
                        expression = helper.GetSelect(new DbField(sqlProvider.GetAttachedTagsConcatStatement(
                            StringResolver.GetString(-869270832), StringResolver.GetString(-869270996), null, settings.VisibleTagId)), settings.Aggregation, true);
                        break;
                    case (DataField)482:
                        expression = helper.GetSelect(new DbField(sqlProvider.GetAttachedTagsConcatStatement(
                            StringResolver.GetString(-869270832), StringResolver.GetString(-869270996), StringResolver.GetString(-869270983), settings.VisibleTagId)), settings.Aggregation, true);
                        break;
                    case (DataField)500:
                        expression = helper.GetSelect(new DbField(sqlProvider.GetAttachedTagsConcatStatement(
                            StringResolver.GetString(-869270832), StringResolver.GetString(-869270996), StringResolver.GetString(-869270986), settings.VisibleTagId)), settings.Aggregation, true);
                        break;
                    // Fields 298, 314 and 317 of the operationDetails tree are computed by
                    // provider methods over a data query built from an empty filter array. This
                    // GetSelect overload takes no third argument.
                    case (DataField)298:
                        expression = helper.GetSelect(sqlProvider.GetOperationDetailPriceOut(ReportProvider.CreateDataQuery(new DataFilter[0])), settings.Aggregation);
                        break;
                    case (DataField)314:
                        expression = helper.GetSelect(sqlProvider.GetOperationDetailVatOutSum(ReportProvider.CreateDataQuery(new DataFilter[0])), settings.Aggregation);
                        break;
                    case (DataField)317:
                        expression = helper.GetSelect(sqlProvider.GetOperationDetailTotalOut(ReportProvider.CreateDataQuery(new DataFilter[0])), settings.Aggregation);
                        break;
                    // Any other field takes the same path as a non-SQL provider, and continue
                    // skips the alias step below.
                    default:
                        columns.Add(new SelectColumnInfo(helper.GetSelect(field, settings.Aggregation, true)));
                        addedFields.Add(field);
                        continue;
                }

                // Computed expressions get the field's alias from FieldsTable, joined by a
                // resolved separator string. GetGroupByColumns groups the computed tag fields by
                // that same alias.
                columns.Add(new SelectColumnInfo(expression + StringResolver.GetString(-869270855) + sqlProvider.FieldsTable.GetFieldAlias(field)));
                addedFields.Add(field);
            }
        }

        // Only when nothing is aggregated: each used source's data fields that are not yet
        // selected are appended as hidden columns with no aggregation. For example, if a used
        // source returns fields 258 and 257 and 257 is already selected, only 258 is appended.
        if (!hasAggregation)
        {
            foreach (FieldsSource source in usedSources)
            {
                foreach (DataField dataField in source.GetDataFields())
                {
                    DbField keyField = dataField;
                    // Keys added here also go into addedFields, so a field shared by two sources
                    // is added only once.
                    if (addedFields.Contains(keyField))
                        continue;

                    addedFields.Add(keyField);
                    columns.Add(new SelectColumnInfo(helper.GetSelect(keyField, (AggregationType)0, true)) { IsHidden = true });
                }
            }
        }

        // Visible columns come first, in node order, followed by the hidden key columns.
        return columns;
    }

    /// <summary>
    /// Collects the tables behind the nodes: each node's own table and its parent's table, when
    /// set. It does not skip valueless or invisible nodes. The HashSet drops duplicates, so the
    /// order of the returned array carries no meaning.
    /// </summary>
    private static DbTable[] GetTables(IEnumerable<FieldNode> nodes)
    {
        HashSet<DbTable> tables = new HashSet<DbTable>();
        foreach (FieldNode node in nodes)
        {
            // A node or parent without a table adds nothing, and a null parent is checked before
            // its table is read.
            if (node.GetTable().HasValue)
                tables.Add(node.GetTable().Value);

            if (node.GetParent() != null && node.GetParent().GetTable().HasValue)
                tables.Add(node.GetParent().GetTable().Value);
        }

        return tables.ToArray();
    }

    /// <summary>
    /// Builds the FROM clause through a fixed sequence of checks against the table set. Five tables
    /// can start the clause. Each later block either wraps the clause so far in a format template
    /// when its anchor table is present, starts the clause when it is still empty, or leaves the
    /// clause unchanged. Returns null if no table in the set is handled.
    /// </summary>
    private static string GetFromClause(List<FieldNode> nodes)
    {
        HashSet<DbTable> tables = new HashSet<DbTable>(GetTables(nodes));
        string fromClause = null;

        // The base tables are checked in turn, and each hit overwrites the previous one, so the
        // last one present wins. With tables 2 and 27 both present, the clause starts from the
        // string for 27.
        if (tables.Contains((DbTable)2))
            fromClause = StringResolver.GetString(-869271037);
        if (tables.Contains((DbTable)22))
            fromClause = StringResolver.GetString(-869271022);
        if (tables.Contains((DbTable)6))
            fromClause = StringResolver.GetString(-869270943);
        if (tables.Contains((DbTable)1))
            fromClause = StringResolver.GetString(-869270927);
        if (tables.Contains((DbTable)27))
            fromClause = StringResolver.GetString(-869270970);

        // Table 24 joins onto 22 when present, or else onto 6. It starts the clause on its own
        // only if neither is present and nothing has started the clause yet.
        if (tables.Contains((DbTable)24))
        {
            if (tables.Contains((DbTable)22))
                fromClause = string.Format(StringResolver.GetString(-869270958), fromClause);
            else if (tables.Contains((DbTable)6))
                fromClause = string.Format(StringResolver.GetString(-869270550), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869270726);
        }

        // Table 17 joins onto 6, or starts the clause if it is still empty. If another base table
        // started the clause and 6 is absent, the clause is left unchanged.
        if (tables.Contains((DbTable)17))
        {
            if (tables.Contains((DbTable)6))
                fromClause = string.Format(StringResolver.GetString(-869270771), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869271374);

            // When any node selects field 341, the whole clause built so far is enclosed between
            // resolved prefix, middle and suffix strings, with a tag query in the middle. Under
            // the SQL DataProvider, the tag query first goes through AdjustSqlBeforeExecute. This
            // step sits inside the block for 17, so it happens only when table 17 is in the set.
            if (nodes.Any(node => node.Value != null && node.Value.Contains<DbField>((DataField)341)))
            {
                string tagsQuery = StringResolver.GetString(-869271421);
                Warehouse.Data.SQL.DataProvider sqlProvider = BusinessDomain.DataAccessProvider as Warehouse.Data.SQL.DataProvider;
                if (sqlProvider != null)
                    tagsQuery = sqlProvider.AdjustSqlBeforeExecute(tagsQuery);

                fromClause = StringResolver.GetString(-869271118) + fromClause + StringResolver.GetString(-869271158) + tagsQuery + StringResolver.GetString(-869271137);
            }
        }

        // Table 18 without 17 starts the clause with the same string the block for 17 uses when it
        // starts the clause, but only if nothing else has started it.
        if (tables.Contains((DbTable)18) && !tables.Contains((DbTable)17) && string.IsNullOrEmpty(fromClause))
            fromClause = StringResolver.GetString(-869271374);

        // Table 15 is joined with a template chosen by the first of 17, 27, 2 or 22 that is
        // present, in that priority.
        if (tables.Contains((DbTable)15))
        {
            if (tables.Contains((DbTable)17))
                fromClause = string.Format(StringResolver.GetString(-869271260), fromClause);
            else if (tables.Contains((DbTable)27))
                fromClause = string.Format(StringResolver.GetString(-869271176), fromClause);
            else if (tables.Contains((DbTable)2))
                fromClause = string.Format(StringResolver.GetString(-869269832), fromClause);
            else if (tables.Contains((DbTable)22))
                fromClause = string.Format(StringResolver.GetString(-869269766), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869270797);
        }

        // Each child table is handled after the block that adds its parent table. That is 16 onto
        // 15 here, and below 21 onto 20, 45 onto 44, 47 onto 46, 49 onto 48, 9 onto 8, 31 onto 30,
        // 39 onto 38, 41 onto 40, 43 onto 42 and 37 onto 36.
        if (tables.Contains((DbTable)16))
        {
            if (tables.Contains((DbTable)15))
                fromClause = string.Format(StringResolver.GetString(-869269956), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869269939);
        }

        if (tables.Contains((DbTable)20))
        {
            if (tables.Contains((DbTable)17))
                fromClause = string.Format(StringResolver.GetString(-869269935), fromClause);
            else if (tables.Contains((DbTable)22))
                fromClause = string.Format(StringResolver.GetString(-869269528), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869270860);
        }

        if (tables.Contains((DbTable)21))
        {
            if (tables.Contains((DbTable)20))
                fromClause = string.Format(StringResolver.GetString(-869269715), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869269647);
        }

        // Table 44 has a separate template when both 6 and 17 are present, and that case is
        // checked before the case with 6 alone.
        if (tables.Contains((DbTable)44))
        {
            if (tables.Contains((DbTable)6) && tables.Contains((DbTable)17))
                fromClause = string.Format(StringResolver.GetString(-869269690), fromClause);
            else if (tables.Contains((DbTable)6))
                fromClause = string.Format(StringResolver.GetString(-869270328), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869270500);
        }

        if (tables.Contains((DbTable)45))
        {
            if (tables.Contains((DbTable)44))
                fromClause = string.Format(StringResolver.GetString(-869270408), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869270127);
        }

        if (tables.Contains((DbTable)46))
        {
            if (tables.Contains((DbTable)20))
                fromClause = string.Format(StringResolver.GetString(-869270071), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869270176);
        }

        if (tables.Contains((DbTable)47))
        {
            if (tables.Contains((DbTable)46))
                fromClause = string.Format(StringResolver.GetString(-869270196), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869272859);
        }

        // With table 18 present, table 48 is joined in two steps. The first template takes the
        // clause and a second resolved string, and its result is wrapped again by another
        // template.
        if (tables.Contains((DbTable)48))
        {
            if (tables.Contains((DbTable)18))
            {
                fromClause = string.Format(StringResolver.GetString(-869272867), fromClause, StringResolver.GetString(-869272993));
                fromClause = string.Format(StringResolver.GetString(-869272667), fromClause);
            }
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869272590);
        }

        if (tables.Contains((DbTable)49))
        {
            if (tables.Contains((DbTable)48))
                fromClause = string.Format(StringResolver.GetString(-869272610), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869272713);
        }

        // Table 8, shared by the items and itemPrices trees, joins onto 18 first, or else onto 27.
        if (tables.Contains((DbTable)8))
        {
            if (tables.Contains((DbTable)18))
                fromClause = string.Format(StringResolver.GetString(-869273425), fromClause);
            else if (tables.Contains((DbTable)27))
                fromClause = string.Format(StringResolver.GetString(-869273363), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869284513);
        }

        if (tables.Contains((DbTable)9))
        {
            if (tables.Contains((DbTable)8))
                fromClause = string.Format(StringResolver.GetString(-869273385), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869273502);
        }

        // Table 30 joins onto the first of 2, 22 or 1 that is present.
        if (tables.Contains((DbTable)30))
        {
            if (tables.Contains((DbTable)2))
                fromClause = string.Format(StringResolver.GetString(-869273484), fromClause);
            else if (tables.Contains((DbTable)22))
                fromClause = string.Format(StringResolver.GetString(-869273168), fromClause);
            else if (tables.Contains((DbTable)1))
                fromClause = string.Format(StringResolver.GetString(-869273092), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869270832);
        }

        if (tables.Contains((DbTable)31))
        {
            if (tables.Contains((DbTable)30))
                fromClause = string.Format(StringResolver.GetString(-869273282), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869273271);
        }

        if (tables.Contains((DbTable)38))
        {
            if (tables.Contains((DbTable)17))
                fromClause = string.Format(StringResolver.GetString(-869273253), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869271916);
        }

        if (tables.Contains((DbTable)39))
        {
            if (tables.Contains((DbTable)38))
                fromClause = string.Format(StringResolver.GetString(-869271814), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869272057);
        }

        if (tables.Contains((DbTable)40))
        {
            if (tables.Contains((DbTable)17))
                fromClause = string.Format(StringResolver.GetString(-869271943), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869271626);
        }

        if (tables.Contains((DbTable)41))
        {
            if (tables.Contains((DbTable)40))
                fromClause = string.Format(StringResolver.GetString(-869271652), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869271751);
        }

        if (tables.Contains((DbTable)42))
        {
            if (tables.Contains((DbTable)17))
                fromClause = string.Format(StringResolver.GetString(-869271781), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869272415);
        }

        if (tables.Contains((DbTable)43))
        {
            if (tables.Contains((DbTable)42))
                fromClause = string.Format(StringResolver.GetString(-869272437), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869272544);
        }

        // Table 36 joins onto 17, or else onto 22.
        if (tables.Contains((DbTable)36))
        {
            if (tables.Contains((DbTable)17))
                fromClause = string.Format(StringResolver.GetString(-869272570), fromClause);
            else if (tables.Contains((DbTable)22))
                fromClause = string.Format(StringResolver.GetString(-869272151), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869272070);
        }

        if (tables.Contains((DbTable)37))
        {
            if (tables.Contains((DbTable)36))
                fromClause = string.Format(StringResolver.GetString(-869272115), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869272216);
        }

        // Table 12 joins onto 27 in preference to 18. Table 34 below joins only onto 8.
        if (tables.Contains((DbTable)12))
        {
            if (tables.Contains((DbTable)27))
                fromClause = string.Format(StringResolver.GetString(-869272207), fromClause);
            else if (tables.Contains((DbTable)18))
                fromClause = string.Format(StringResolver.GetString(-869274969), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869274910);
        }

        if (tables.Contains((DbTable)34))
        {
            if (tables.Contains((DbTable)8))
                fromClause = string.Format(StringResolver.GetString(-869274883), fromClause);
            else if (string.IsNullOrEmpty(fromClause))
                fromClause = StringResolver.GetString(-869275088);
        }

        // Null when the set holds no table handled above.
        return fromClause;
    }

    /// <summary>
    /// Lists GROUP BY expressions for the fields of visible nodes whose aggregation is
    /// (AggregationType)1; nodes with any other aggregation contribute nothing. Every field of such
    /// a node is listed without aggregation, with false as the third GetSelect argument where
    /// GetSelectColumns passes true.
    /// </summary>
    private static List<string> GetGroupByColumns(IEnumerable<FieldNode> nodes)
    {
        List<string> columns = new List<string>();
        Warehouse.Data.SQL.DataProvider sqlProvider = BusinessDomain.DataAccessProvider as Warehouse.Data.SQL.DataProvider;
        Warehouse.Data.SqlHelper helper = BusinessDomain.DataAccessProvider.GetSqlHelper();

        foreach (FieldNode node in nodes)
        {
            // Same skip rules as GetSelectColumns, plus the aggregation test.
            if (node.Value == null ||
                node.GetSettings().Visibility == VisibilityType.AlwaysInvisible ||
                node.GetSettings().Aggregation != (AggregationType)1)
                continue;

            foreach (DbField field in node.Value)
            {
                switch (field.StrongField)
                {
                    // Under the SQL DataProvider, these fields are grouped by the alias from
                    // FieldsTable instead of an expression. The list covers the computed tag
                    // fields, which GetSelectColumns selects under that alias, and the ranges 347
                    // to 368 and 373 to 379. Without the SQL provider they fall back to the helper
                    // expression like any other field.
                    case (DataField)189:
                    case (DataField)194:
                    case (DataField)250:
                    case (DataField)347:
                    case (DataField)348:
                    case (DataField)349:
                    case (DataField)350:
                    case (DataField)351:
                    case (DataField)352:
                    case (DataField)353:
                    case (DataField)354:
                    case (DataField)355:
                    case (DataField)356:
                    case (DataField)357:
                    case (DataField)358:
                    case (DataField)359:
                    case (DataField)360:
                    case (DataField)361:
                    case (DataField)362:
                    case (DataField)363:
                    case (DataField)364:
                    case (DataField)365:
                    case (DataField)366:
                    case (DataField)367:
                    case (DataField)368:
                    case (DataField)373:
                    case (DataField)374:
                    case (DataField)375:
                    case (DataField)376:
                    case (DataField)377:
                    case (DataField)378:
                    case (DataField)379:
                    case (DataField)482:
                    case (DataField)500:
                    case (DataField)652:
                    case (DataField)767:
                    case (DataField)910:
                    case (DataField)963:
                        columns.Add(sqlProvider != null ?
                            sqlProvider.FieldsTable.GetFieldAlias(field) :
                            helper.GetSelect(field, (AggregationType)0, false));
                        break;
                    // All other fields are grouped by the helper's expression for the field.
                    default:
                        columns.Add(helper.GetSelect(field, (AggregationType)0, false));
                        break;
                }
            }
        }

        return columns;
    }

    /// <summary>
    /// Returns the shared dictionary itself, so any change a caller makes to it is seen by every
    /// later caller. Every filter type that GetFilterTypesFor can return has a key here.
    /// </summary>
    public static Dictionary<FilterType, string> GetFilterTypeLabels()
    {
        // Built on the first call, with each label translated through Translator at that moment.
        if (filterTypeLabels == null)
            filterTypeLabels = new Dictionary<FilterType, string>
            {
                { FilterType.Empty, Translator.GetString(StringResolver.GetString(-869275136)) },
                { FilterType.DateRange, Translator.GetString(StringResolver.GetString(-869275120)) },
                { FilterType.DateTimeRange, Translator.GetString(StringResolver.GetString(-869275039)) },
                { FilterType.DateTimeCompare, Translator.GetString(StringResolver.GetString(-869275017)) },
                { FilterType.TimeRange, Translator.GetString(StringResolver.GetString(-869275041)) },
                { FilterType.Compare, Translator.GetString(StringResolver.GetString(-869274720)) },
                { FilterType.Range, Translator.GetString(StringResolver.GetString(-869274690)) },
                { FilterType.Find, Translator.GetString(StringResolver.GetString(-869274742)) },
                { FilterType.OperationTypes, Translator.GetString(StringResolver.GetString(-869274747)) },
                { FilterType.OperationTypesAndCorrections, Translator.GetString(StringResolver.GetString(-869274645)) },
                { FilterType.OperationTypesWithPayments, Translator.GetString(StringResolver.GetString(-869274687)) },
                { FilterType.OperationTypeCategories, Translator.GetString(StringResolver.GetString(-869274843)) },
                { FilterType.DocumentTypes, Translator.GetString(StringResolver.GetString(-869274875)) },
                { FilterType.PriceGroupTypes, Translator.GetString(StringResolver.GetString(-869274774)) },
                { FilterType.BasePaymentTypes, Translator.GetString(StringResolver.GetString(-869274766)) },
                { FilterType.PaymentTypes, Translator.GetString(StringResolver.GetString(-869274789)) },
                { FilterType.PaymentModes, Translator.GetString(StringResolver.GetString(-869275473)) },
                { FilterType.SignTypes, Translator.GetString(StringResolver.GetString(-869275468)) },
                { FilterType.PartnerTypes, Translator.GetString(StringResolver.GetString(-869275515)) },
                { FilterType.ItemTypes, Translator.GetString(StringResolver.GetString(-869275415)) },
                { FilterType.UserAccessLevel, Translator.GetString(StringResolver.GetString(-869275398)) },
                { FilterType.TurnoverTypes, Translator.GetString(StringResolver.GetString(-869275444)) },
                { FilterType.TurnoverDirection, Translator.GetString(StringResolver.GetString(-869275439)) },
                { FilterType.GroupName, Translator.GetString(StringResolver.GetString(-869275589)) },
                { FilterType.TagName, Translator.GetString(StringResolver.GetString(-869275635)) },
                { FilterType.BookingStatuses, Translator.GetString(StringResolver.GetString(-869275619)) },
                { FilterType.OperationStatuses, Translator.GetString(StringResolver.GetString(-869275548)) },
                { FilterType.CountryCodes, Translator.GetString(StringResolver.GetString(-869275571)) }
            };

        return filterTypeLabels;
    }

    /// <summary>
    /// Maps a field's data type, as ReportProvider.GetDataFieldType reports it, to the filter types
    /// offered for that field. A null field gives an empty array, and every other result ends with
    /// FilterType.Empty. Types 4 to 8 and 11 list Compare before Range, while 9, 20 and 28 list
    /// Range first. Types 12, 29, 30 and 31 offer no Find.
    /// </summary>
    public static FilterType[] GetFilterTypesFor(DbField field)
    {
        if (field == null)
            return new FilterType[0];

        switch (ReportProvider.GetDataFieldType(field))
        {
            case (DataType)0:
                return new[] { FilterType.DateRange, FilterType.Empty };
            case (DataType)1:
                return new[] { FilterType.DateTimeRange, FilterType.DateRange, FilterType.DateTimeCompare, FilterType.Empty };
            case (DataType)3:
                return new[] { FilterType.TimeRange, FilterType.Empty };
            case (DataType)4:
            case (DataType)5:
            case (DataType)6:
            case (DataType)7:
            case (DataType)8:
            case (DataType)11:
                return new[] { FilterType.Compare, FilterType.Range, FilterType.Empty };
            case (DataType)9:
            case (DataType)20:
            case (DataType)28:
                return new[] { FilterType.Range, FilterType.Compare, FilterType.Empty };
            case (DataType)12:
                return new[] { FilterType.OperationTypes, FilterType.OperationTypesAndCorrections, FilterType.OperationTypesWithPayments, FilterType.OperationTypeCategories, FilterType.Empty };
            case (DataType)13:
                return new[] { FilterType.DocumentTypes, FilterType.Find, FilterType.Empty };
            case (DataType)15:
                return new[] { FilterType.BasePaymentTypes, FilterType.Find, FilterType.Empty };
            case (DataType)21:
                return new[] { FilterType.PaymentTypes, FilterType.Find, FilterType.Empty };
            case (DataType)24:
                return new[] { FilterType.SignTypes, FilterType.Find, FilterType.Empty };
            case (DataType)14:
                return new[] { FilterType.PriceGroupTypes, FilterType.Find, FilterType.Empty };
            case (DataType)16:
                return new[] { FilterType.PartnerTypes, FilterType.Find, FilterType.Empty };
            case (DataType)17:
                return new[] { FilterType.ItemTypes, FilterType.Find, FilterType.Empty };
            case (DataType)18:
                return new[] { FilterType.UserAccessLevel, FilterType.Find, FilterType.Empty };
            case (DataType)22:
                return new[] { FilterType.TurnoverTypes, FilterType.Find, FilterType.Empty };
            case (DataType)23:
                return new[] { FilterType.TurnoverDirection, FilterType.Find, FilterType.Empty };
            case (DataType)25:
                return new[] { FilterType.PaymentModes, FilterType.Find, FilterType.Empty };
            case (DataType)19:
                return new[] { FilterType.Find, FilterType.Empty };
            case (DataType)26:
                return new[] { FilterType.GroupName, FilterType.Find, FilterType.Empty };
            case (DataType)27:
                return new[] { FilterType.TagName, FilterType.Find, FilterType.Empty };
            case (DataType)29:
                return new[] { FilterType.BookingStatuses, FilterType.Empty };
            case (DataType)30:
                return new[] { FilterType.OperationStatuses, FilterType.Empty };
            case (DataType)31:
                return new[] { FilterType.CountryCodes, FilterType.Empty };
            // Unlisted data types get Find, Compare, Range and Empty.
            default:
                return new[] { FilterType.Find, FilterType.Compare, FilterType.Range, FilterType.Empty };
        }
    }

    /// <summary>
    /// Built lazily and shared, like filterTypeLabels. Every logic value GetFilterLogicsFor returns
    /// has a key here; values 1, 14 and 15 have none.
    /// </summary>
    public static Dictionary<DataFilterLogic, string> GetFilterLogicLabels()
    {
        if (filterLogicLabels == null)
            filterLogicLabels = new Dictionary<DataFilterLogic, string>
            {
                { (DataFilterLogic)0, Translator.GetString(StringResolver.GetString(-869275555)) },
                { (DataFilterLogic)2, Translator.GetString(StringResolver.GetString(-869275220)) },
                { (DataFilterLogic)3, Translator.GetString(StringResolver.GetString(-869275202)) },
                { (DataFilterLogic)4, Translator.GetString(StringResolver.GetString(-869275250)) },
                { (DataFilterLogic)5, Translator.GetString(StringResolver.GetString(-869275248)) },
                { (DataFilterLogic)6, Translator.GetString(StringResolver.GetString(-869275154)) },
                { (DataFilterLogic)7, Translator.GetString(StringResolver.GetString(-869275147)) },
                { (DataFilterLogic)8, Translator.GetString(StringResolver.GetString(-869275200)) },
                { (DataFilterLogic)9, Translator.GetString(StringResolver.GetString(-869275180)) },
                { (DataFilterLogic)19, Translator.GetString(StringResolver.GetString(-869275354)) },
                { (DataFilterLogic)10, Translator.GetString(StringResolver.GetString(-869275379)) },
                { (DataFilterLogic)20, Translator.GetString(StringResolver.GetString(-869275361)) },
                { (DataFilterLogic)16, Translator.GetString(StringResolver.GetString(-869275274)) },
                { (DataFilterLogic)17, Translator.GetString(StringResolver.GetString(-869275323)) },
                { (DataFilterLogic)11, Translator.GetString(StringResolver.GetString(-869273945)) },
                { (DataFilterLogic)12, Translator.GetString(StringResolver.GetString(-869273981)) },
                { (DataFilterLogic)13, Translator.GetString(StringResolver.GetString(-869273873)) },
                { (DataFilterLogic)18, Translator.GetString(StringResolver.GetString(-869273857)) }
            };

        return filterLogicLabels;
    }

    /// <summary>
    /// Maps a filter type to the logic values allowed for it. The three range types share 9, and
    /// TimeRange uses 19. Compare offers six comparisons, and each list-based type offers only 4.
    /// GroupName and TagName each have a pair of their own.
    /// </summary>
    public static DataFilterLogic[] GetFilterLogicsFor(FilterType filterType)
    {
        switch (filterType)
        {
            case FilterType.DateRange:
            case FilterType.DateTimeRange:
            case FilterType.Range:
                return new[] { (DataFilterLogic)9 };
            case FilterType.TimeRange:
                return new[] { (DataFilterLogic)19 };
            case FilterType.DateTimeCompare:
                return new[] { (DataFilterLogic)11, (DataFilterLogic)12 };
            case FilterType.Empty:
                return new[] { (DataFilterLogic)18 };
            case FilterType.Compare:
                return new[] { (DataFilterLogic)5, (DataFilterLogic)6, (DataFilterLogic)4, (DataFilterLogic)13, (DataFilterLogic)8, (DataFilterLogic)7 };
            case FilterType.OperationTypes:
            case FilterType.OperationTypesAndCorrections:
            case FilterType.OperationTypesWithPayments:
            case FilterType.DocumentTypes:
            case FilterType.PriceGroupTypes:
            case FilterType.BasePaymentTypes:
            case FilterType.PaymentTypes:
            case FilterType.PartnerTypes:
            case FilterType.ItemTypes:
            case FilterType.UserAccessLevel:
            case FilterType.TurnoverTypes:
            case FilterType.TurnoverDirection:
            case FilterType.SignTypes:
            case FilterType.PaymentModes:
            case FilterType.BookingStatuses:
            case FilterType.OperationStatuses:
            case FilterType.CountryCodes:
            case FilterType.OperationTypeCategories:
                return new[] { (DataFilterLogic)4 };
            case FilterType.GroupName:
                return new[] { (DataFilterLogic)10, (DataFilterLogic)20 };
            case FilterType.TagName:
                return new[] { (DataFilterLogic)16, (DataFilterLogic)17 };
            // FilterType.Find has no case of its own and lands here, as does any unlisted type,
            // getting 0, 4, 2 and 3.
            default:
                return new[] { (DataFilterLogic)0, (DataFilterLogic)4, (DataFilterLogic)2, (DataFilterLogic)3 };
        }
    }

    /// <summary>
    /// Returns the shared list. Its order is the order written below, not numeric order.
    /// </summary>
    public static List<KeyValuePair<ConditionCombineLogic, string>> GetCombineLogicLabels()
    {
        if (combineLogicLabels == null)
            combineLogicLabels = new List<KeyValuePair<ConditionCombineLogic, string>>
            {
                new KeyValuePair<ConditionCombineLogic, string>((ConditionCombineLogic)0, Translator.GetString(StringResolver.GetString(-869273918))),
                new KeyValuePair<ConditionCombineLogic, string>((ConditionCombineLogic)2, Translator.GetString(StringResolver.GetString(-869273892))),
                new KeyValuePair<ConditionCombineLogic, string>((ConditionCombineLogic)1, Translator.GetString(StringResolver.GetString(-869274070))),
                new KeyValuePair<ConditionCombineLogic, string>((ConditionCombineLogic)3, Translator.GetString(StringResolver.GetString(-869274077)))
            };

        return combineLogicLabels;
    }
}
