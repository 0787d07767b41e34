/// <summary>How the item grid of the order page and of the kiosk's order screen is edited, or what a tap on an order line does.</summary>
internal enum EditMode
{
	None,
	Operate,
	Configure,
	ConfigureInterface,
	ConfigureTabs,
	ConfigureFooter,
	Layout,
	Cells,
	Color,
	Icon,
	Add,
	Delete,
	OneItemsList,
	AllItemsList,
	DefaultAction,
	ChangeQuantityAction,
	ChangeAlternativeUnitAction,
	AddItemPartAction,
	DelItemPartAction,
	ModifyPartAction,
	ModifyPayAction,
	Visibility
}
