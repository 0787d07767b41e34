/// <summary>
/// What a touch screen button is made to do, as ItemTypeChooseDialog offers it: sell an item, print
/// a report, take a note, a loyalty card, a payment or an advance, show a group of items, search,
/// print a duplicate, type on a keypad, register cash, check a price or take a return.
/// </summary>
internal enum ItemTypeChoice
{
	Item,
	OperatorReport,
	ManagerReport,
	Note,
	Loyalty,
	EmptyGroup,
	ItemsGroup,
	ItemsGroupRecursive,
	Payment,
	Advance,
	Search,
	PrintDuplicate,
	Keypad,
	SearchByCode,
	SearchByBarcode,
	RegisterCash,
	PriceChecker,
	Return
}
