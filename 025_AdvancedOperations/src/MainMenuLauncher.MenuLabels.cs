/*
 * Holds a shared set of delegate slots for the menu launcher, together with the small instance
 * methods whose signatures fit them. The Func<string> slots share the shape of the parameterless
 * GetTextN methods. Each of those methods resolves an integer key through
 * StringResolver.ResolveString and returns what Translator.GetString gives back for it. The
 * EventHandler slots share the (object, EventArgs) shape of the handlers, which open a document
 * choice dialog modally and dispose it afterwards. The remaining slots type predicates, mappers,
 * selectors and providers over business types such as sales, invoices, operations, bookings and
 * notes. All behaviour runs through the single static Instance, and none of the shown methods
 * reads or writes a field, so calls never depend on each other's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Document = Warehouse.Business.Documents.Document;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Mono.Addins;

[Extension("/Warehouse/Presentation/Menu")]
internal sealed partial class AdvancedOperationsMainMenuLauncher : IMenuLauncher
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// TextSource1 to TextSource176, interleaved in number order with other fields down to
        /// TextSource176, and TextSource177 further down all have the Func&lt;string&gt; type of
        /// the parameterless GetTextN methods, so a method group such as Instance.GetText1 fits any
        /// of them. These fields are static, so every launcher shares one value per slot. Each
        /// starts as null, and invoking a slot that is still null throws NullReferenceException.
        /// </summary>
        public static Func<string> TextSource1;
        public static Func<string> TextSource2;
        public static Func<string> TextSource3;
        public static Func<string> TextSource4;
        public static Func<string> TextSource5;
        public static Func<string> TextSource6;
        public static Func<string> TextSource7;
        public static Func<string> TextSource8;
        public static Func<string> TextSource9;
        public static Func<string> TextSource10;
        public static Func<string> TextSource11;
        public static Func<string> TextSource12;
        /// <summary>
        /// ClickHandler1 to ClickHandler7 are EventHandler slots. OpenFirstDialog,
        /// OpenSecondDialog, OpenThirdDialog, RunCommand1 and OpenInvoiceChooser all take (object
        /// sender, EventArgs e) and return void, which is exactly this delegate's shape, so any of
        /// them can be stored here and invoked as an event handler.
        /// </summary>
        public static EventHandler ClickHandler1;
        public static Func<string> TextSource13;
        public static EventHandler ClickHandler2;
        public static Func<string> TextSource14;
        public static Func<string> TextSource15;
        public static Func<string> TextSource16;
        public static Func<string> TextSource17;
        public static Func<string> TextSource18;
        public static Func<string> TextSource19;
        public static EventHandler ClickHandler3;
        public static Func<string> TextSource20;
        public static EventHandler ClickHandler4;
        public static Func<string> TextSource21;
        public static Func<string> TextSource22;
        public static Func<string> TextSource23;
        public static Func<string> TextSource24;
        public static Func<string> TextSource25;
        public static Func<string> TextSource26;
        public static Func<string> TextSource27;
        public static Func<string> TextSource28;
        public static Func<string> TextSource29;
        public static Func<string> TextSource30;
        public static Func<string> TextSource31;
        public static Func<string> TextSource32;
        public static Func<string> TextSource33;
        public static Func<string> TextSource34;
        public static Func<string> TextSource35;
        public static Func<string> TextSource36;
        public static Func<string> TextSource37;
        public static Func<string> TextSource38;
        public static Func<string> TextSource39;
        public static Func<string> TextSource40;
        public static Func<string> TextSource41;
        public static Func<string> TextSource42;
        public static Func<string> TextSource43;
        public static Func<string> TextSource44;
        public static Func<string> TextSource45;
        public static Func<string> TextSource46;
        public static Func<string> TextSource47;
        public static Func<string> TextSource48;
        public static Func<string> TextSource49;
        public static Func<string> TextSource50;
        public static Func<string> TextSource51;
        public static EventHandler ClickHandler5;
        public static Func<string> TextSource52;
        public static Func<string> TextSource53;
        public static Func<string> TextSource54;
        public static Func<string> TextSource55;
        public static Func<string> TextSource56;
        public static Func<string> TextSource57;
        public static Func<string> TextSource58;
        public static Func<string> TextSource59;
        public static Func<string> TextSource60;
        public static Func<string> TextSource61;
        public static Func<string> TextSource62;
        public static Func<string> TextSource63;
        public static Func<string> TextSource64;
        public static Func<string> TextSource65;
        public static Func<string> TextSource66;
        public static Func<string> TextSource67;
        public static Func<string> TextSource68;
        public static Func<string> TextSource69;
        public static Func<string> TextSource70;
        public static Func<string> TextSource71;
        public static Func<string> TextSource72;
        public static Func<string> TextSource73;
        public static Func<string> TextSource74;
        public static Func<string> TextSource75;
        public static Func<string> TextSource76;
        public static Func<string> TextSource77;
        public static Func<string> TextSource78;
        public static Func<string> TextSource79;
        public static EventHandler ClickHandler6;
        public static Func<string> TextSource80;
        public static EventHandler ClickHandler7;
        public static Func<string> TextSource81;
        public static Func<string> TextSource82;
        public static Func<string> TextSource83;
        public static Func<string> TextSource84;
        public static Func<string> TextSource85;
        public static Func<string> TextSource86;
        public static Func<string> TextSource87;
        public static Func<string> TextSource88;
        public static Func<string> TextSource89;
        public static Func<string> TextSource90;
        public static Func<string> TextSource91;
        public static Func<string> TextSource92;
        public static Func<string> TextSource93;
        public static Func<string> TextSource94;
        public static Func<string> TextSource95;
        public static Func<string> TextSource96;
        public static Func<string> TextSource97;
        public static Func<string> TextSource98;
        public static Func<string> TextSource99;
        public static Func<string> TextSource100;
        public static Func<string> TextSource101;
        public static Func<string> TextSource102;
        public static Func<string> TextSource103;
        public static Func<string> TextSource104;
        public static Func<string> TextSource105;
        public static Func<string> TextSource106;
        public static Func<string> TextSource107;
        public static Func<string> TextSource108;
        public static Func<string> TextSource109;
        public static Func<string> TextSource110;
        public static Func<string> TextSource111;
        public static Func<string> TextSource112;
        public static Func<string> TextSource113;
        public static Func<string> TextSource114;
        public static Func<string> TextSource115;
        public static Func<string> TextSource116;
        public static Func<string> TextSource117;
        public static Func<string> TextSource118;
        public static Func<string> TextSource119;
        public static Func<string> TextSource120;
        public static Func<string> TextSource121;
        public static Func<string> TextSource122;
        public static Func<string> TextSource123;
        public static Func<string> TextSource124;
        public static Func<string> TextSource125;
        public static Func<string> TextSource126;
        public static Func<string> TextSource127;
        public static Func<string> TextSource128;
        public static Func<string> TextSource129;
        public static Func<string> TextSource130;
        public static Func<string> TextSource131;
        public static Func<string> TextSource132;
        public static Func<string> TextSource133;
        public static Func<string> TextSource134;
        public static Func<string> TextSource135;
        public static Func<string> TextSource136;
        public static Func<string> TextSource137;
        public static Func<string> TextSource138;
        public static Func<string> TextSource139;
        public static Func<string> TextSource140;
        public static Func<string> TextSource141;
        public static Func<string> TextSource142;
        public static Func<string> TextSource143;
        public static Func<string> TextSource144;
        public static Func<string> TextSource145;
        public static Func<string> TextSource146;
        public static Func<string> TextSource147;
        public static Func<string> TextSource148;
        public static Func<string> TextSource149;
        public static Func<string> TextSource150;
        public static Func<string> TextSource151;
        public static Func<string> TextSource152;
        public static Func<string> TextSource153;
        public static Func<string> TextSource154;
        public static Func<string> TextSource155;
        public static Func<string> TextSource156;
        public static Func<string> TextSource157;
        public static Func<string> TextSource158;
        public static Func<string> TextSource159;
        public static Func<string> TextSource160;
        public static Func<string> TextSource161;
        public static Func<string> TextSource162;
        public static Func<string> TextSource163;
        public static Func<string> TextSource164;
        /// <summary>
        /// Mapper1 turns one CrmActivityTypeDefinition into a string-to-string pair, and Provider1
        /// yields a sequence of the same KeyValuePair&lt;string, string&gt; type without taking any
        /// input. The element types line up, so a sequence of Mapper1 results has the element type
        /// Provider1 returns.
        /// </summary>
        public static Func<CrmActivityTypeDefinition, KeyValuePair<string, string>> Mapper1;
        public static Func<IEnumerable<KeyValuePair<string, string>>> Provider1;
        public static Func<string> TextSource165;
        public static Func<string> TextSource166;
        public static Func<string> TextSource167;
        public static Func<string> TextSource168;
        public static Func<string> TextSource169;
        public static Func<string> TextSource170;
        public static Func<string> TextSource171;
        public static Func<string> TextSource172;
        public static Func<string> TextSource173;
        public static Func<string> TextSource174;
        public static Func<string> TextSource175;
        public static Func<string> TextSource176;
        /// <summary>
        /// Predicate1 and Mapper2 take the same Sale input, one answering true or false and the
        /// other yielding a double, so the two can filter a set of sales and then read a number
        /// from each survivor. Predicate2 and Mapper3 repeat this shape for SalesOrder.
        /// </summary>
        public static Func<Sale, bool> Predicate1;
        public static Func<Sale, double> Mapper2;
        public static Func<SalesOrder, bool> Predicate2;
        public static Func<SalesOrder, double> Mapper3;
        /// <summary>
        /// Unlike the other Predicate fields, Predicate3 takes no argument: it is a parameterless
        /// function that returns an ObjectsContainer holding an IList&lt;Booking&gt; and a bool.
        /// </summary>
        public static Func<ObjectsContainer<IList<Booking>, bool>> Predicate3;
        /// <summary>
        /// Predicate4 and Predicate6 have the identical Purchase-to-bool type but are separate
        /// slots, so each can hold a different test. Swapping what they hold changes which test
        /// applies at each place it is read. Predicate5 is the PurchaseReturn counterpart.
        /// </summary>
        public static Func<Purchase, bool> Predicate4;
        public static Func<PurchaseReturn, bool> Predicate5;
        public static Func<Purchase, bool> Predicate6;
        /// <summary>
        /// Mapper4 accepts an untyped object and returns an Operation, while Predicate7 and
        /// Predicate8 both test an Operation. A value produced by Mapper4 can therefore be passed
        /// straight into either predicate without a cast.
        /// </summary>
        public static Func<object, Operation> Mapper4;
        public static Func<Operation, bool> Predicate7;
        public static Func<Operation, bool> Predicate8;
        /// <summary>
        /// TextSource177 sits among the mappers but has the same Func&lt;string&gt; shape as the
        /// other text slots, so any GetTextN method group fits it too.
        /// </summary>
        public static Func<string> TextSource177;
        /// <summary>
        /// From here to Mapper34, apart from the Invoice pairs and Selector1, the fields come in
        /// pairs. The first mapper of each pair turns one specific business type (Waste here, then
        /// WriteOff, Return, PurchaseReturn, ProformaInvoice, Offer, SalesOrder, PurchaseOrder,
        /// Consignment, Sale, ConsignmentReturn, WarrantyCard, Promotion, PriceChange) into a
        /// DocumentBase. The second mapper turns a Document[] into a DialogBase.
        /// </summary>
        public static Func<Waste, DocumentBase> Mapper5;
        /// <summary>
        /// Document in this signature is Warehouse.Business.Documents.Document, fixed by the using
        /// alias in the file header. The alias pins that type even though several Warehouse
        /// namespaces are imported here.
        /// </summary>
        public static Func<Document[], DialogBase> Mapper6;
        /// <summary>
        /// Mapper7 maps an Invoice to an Invoice, so each element can be replaced or adjusted while
        /// the element type stays the same, and Predicate9 then tests an Invoice. Mapper8 and
        /// Predicate10 form a second pair of identical types, kept in separate slots so the two
        /// pairs can hold different logic.
        /// </summary>
        public static Func<Invoice, Invoice> Mapper7;
        public static Func<Invoice, bool> Predicate9;
        public static Func<Invoice, Invoice> Mapper8;
        public static Func<Invoice, bool> Predicate10;
        public static Func<WriteOff, DocumentBase> Mapper9;
        public static Func<Document[], DialogBase> Mapper10;
        public static Func<Return, DocumentBase> Mapper11;
        public static Func<Document[], DialogBase> Mapper12;
        public static Func<PurchaseReturn, DocumentBase> Mapper13;
        public static Func<Document[], DialogBase> Mapper14;
        public static Func<ProformaInvoice, DocumentBase> Mapper15;
        public static Func<Document[], DialogBase> Mapper16;
        public static Func<Offer, DocumentBase> Mapper17;
        public static Func<Document[], DialogBase> Mapper18;
        public static Func<SalesOrder, DocumentBase> Mapper19;
        public static Func<Document[], DialogBase> Mapper20;
        public static Func<PurchaseOrder, DocumentBase> Mapper21;
        public static Func<Document[], DialogBase> Mapper22;
        public static Func<Consignment, DocumentBase> Mapper23;
        public static Func<Document[], DialogBase> Mapper24;
        public static Func<Sale, DocumentBase> Mapper25;
        public static Func<Document[], DialogBase> Mapper26;
        public static Func<ConsignmentReturn, DocumentBase> Mapper27;
        public static Func<Document[], DialogBase> Mapper28;
        public static Func<WarrantyCard, DocumentBase> Mapper29;
        public static Func<Document[], DialogBase> Mapper30;
        /// <summary>
        /// Selector1 reads a long from each CrmActivity. It is typed as a key selector over CRM
        /// activities and breaks the run of document and dialog mapper pairs around it.
        /// </summary>
        public static Func<CrmActivity, long> Selector1;
        public static Func<Promotion, DocumentBase> Mapper31;
        public static Func<Document[], DialogBase> Mapper32;
        public static Func<PriceChange, DocumentBase> Mapper33;
        public static Func<Document[], DialogBase> Mapper34;
        /// <summary>
        /// Mapper35 turns a Booking into a DocumentBase. Selector2 reads a long from a
        /// BookingDetail, and Mapper36 accepts exactly such a long and returns a Partner that
        /// Predicate12 can test. The types thus chain from a booking detail, to a partner, to a
        /// yes-or-no answer. Predicate11 separately tests an OperationProperty.
        /// </summary>
        public static Func<Booking, DocumentBase> Mapper35;
        public static Func<BookingDetail, long> Selector2;
        public static Func<OperationProperty, bool> Predicate11;
        public static Func<long, Partner> Mapper36;
        public static Func<Partner, bool> Predicate12;
        /// <summary>
        /// Mapper37 has the same Booking-to-DocumentBase type as Mapper35 but is its own slot, so
        /// the two can differ.
        /// </summary>
        public static Func<Booking, DocumentBase> Mapper37;
        /// <summary>
        /// Debit notes and credit notes each get two mapper-predicate pairs of identical types.
        /// Each mapper converts a DebitNote into a DebitNoteDocument, or a CreditNote into a
        /// CreditNoteDocument, and the matching predicate tests that converted document rather than
        /// the original note.
        /// </summary>
        public static Func<DebitNote, DebitNoteDocument> Mapper38;
        public static Func<DebitNoteDocument, bool> Predicate13;
        public static Func<DebitNote, DebitNoteDocument> Mapper39;
        public static Func<DebitNoteDocument, bool> Predicate14;
        public static Func<CreditNote, CreditNoteDocument> Mapper40;
        public static Func<CreditNoteDocument, bool> Predicate15;
        public static Func<CreditNote, CreditNoteDocument> Mapper41;
        public static Func<CreditNoteDocument, bool> Predicate16;
        /// <summary>
        /// ItemIdSelector reads a long from an Item, and Provider2 takes a long and returns a
        /// sequence of longs, so an id read from an item fits Provider2's input directly.
        /// </summary>
        public static Func<Item, long> ItemIdSelector;
        public static Func<long, IEnumerable<long>> Provider2;
        /// <summary>
        /// Selector4 reads one long from an ObjectsContainer of eight values: long, long, three
        /// doubles, long, string and long.
        /// </summary>
        public static Func<ObjectsContainer<long, long, double, double, double, long, string, long>, long> Selector4;
        /// <summary>
        /// Mapper42 maps an Operation to an Operation, keeping the element type. Selector5 and
        /// Selector6 each read a DateTime from an Operation, the key selector shape used by
        /// ordering or grouping over operations. They are two slots, so two different dates or
        /// orderings can be held at once.
        /// </summary>
        public static Func<Operation, Operation> Mapper42;
        public static Func<Operation, DateTime> Selector5;
        public static Func<Operation, DateTime> Selector6;

        /// <summary>
        /// The one shared object on which the GetTextN methods and the handlers run. These are
        /// instance methods, so delegates to them need a target, and this field supplies it. It is
        /// created once, before any static field of the class is first used. The class declares no
        /// instance fields, so every caller sees the same behaviour from it.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache ();

        /// <summary>
        /// Each GetTextN turns its integer key into a string through StringResolver.ResolveString
        /// and passes that string, with null as the second argument, to Translator.GetString,
        /// returning the result unchanged. No result is kept, so each call runs both lookups again.
        /// When two methods share a key they return the same text, and editing one method's key
        /// changes only that method's result.
        /// </summary>
        internal string GetText1 () { return Translator.GetString (StringResolver.ResolveString (-1290979297), null); }
        internal string GetText2 () { return Translator.GetString (StringResolver.ResolveString (-1290979309), null); }
        internal string GetText3 () { return Translator.GetString (StringResolver.ResolveString (-1290979229), null); }
        internal string GetText4 () { return Translator.GetString (StringResolver.ResolveString (-1290979216), null); }
        internal string GetText5 () { return Translator.GetString (StringResolver.ResolveString (-1290979234), null); }
        internal string GetText6 () { return Translator.GetString (StringResolver.ResolveString (-1290978900), null); }
        internal string GetText7 () { return Translator.GetString (StringResolver.ResolveString (-1290978883), null); }
        internal string GetText8 () { return Translator.GetString (StringResolver.ResolveString (-1290978929), null); }
        internal string GetText9 () { return Translator.GetString (StringResolver.ResolveString (-1290978925), null); }
        internal string GetText10 () { return Translator.GetString (StringResolver.ResolveString (-1290978832), null); }
        internal string GetText11 () { return Translator.GetString (StringResolver.ResolveString (-1290979011), null); }

        /// <summary>
        /// Opens a DebitNoteChoiceDialog in Print choice mode and blocks in Run until it closes.
        /// The response from Run is discarded, so anything done with the chosen notes happens
        /// inside the dialog. The using block disposes the dialog on every exit path, including an
        /// exception thrown by Run.
        /// </summary>
        internal void OpenFirstDialog (object sender, EventArgs e)
        {
            using (DebitNoteChoiceDialog dialog = new DebitNoteChoiceDialog (DocumentChoiceType.Print))
                dialog.Run ();
        }

        /// <summary>
        /// Follows the same pattern as OpenFirstDialog, but for credit notes. A
        /// ChooseCreditNoteDialog is run in Print mode, its response is ignored, and the using
        /// block disposes it. The two handlers differ only in the dialog type they create.
        /// </summary>
        internal void OpenSecondDialog (object sender, EventArgs e)
        {
            using (ChooseCreditNoteDialog dialog = new ChooseCreditNoteDialog (DocumentChoiceType.Print))
                dialog.Run ();
        }

        /// <summary>
        /// GetText12 passes the same key as GetText87, so the two return identical text.
        /// </summary>
        internal string GetText12 () { return Translator.GetString (StringResolver.ResolveString (-1290978956), null); }
        internal string GetText13 () { return Translator.GetString (StringResolver.ResolveString (-1290979004), null); }
        internal string GetText14 () { return Translator.GetString (StringResolver.ResolveString (-1290978989), null); }
        internal string GetText15 () { return Translator.GetString (StringResolver.ResolveString (-1291008373), null); }
        internal string GetText16 () { return Translator.GetString (StringResolver.ResolveString (-1291008281), null); }
        internal string GetText17 () { return Translator.GetString (StringResolver.ResolveString (-1291008312), null); }

        /// <summary>
        /// Runs an InvoiceChoiceDialog in Print mode and ignores its response, like the two
        /// handlers above. OpenInvoiceChooser is the contrast: it uses InvoiceChoiceDialog2 in Edit
        /// mode and acts on what the user picked.
        /// </summary>
        internal void OpenThirdDialog (object sender, EventArgs e)
        {
            using (InvoiceChoiceDialog dialog = new InvoiceChoiceDialog (DocumentChoiceType.Print))
                dialog.Run ();
        }

        internal string GetText18 () { return Translator.GetString (StringResolver.ResolveString (-1291008467), null); }
        internal string GetText19 () { return Translator.GetString (StringResolver.ResolveString (-1291008489), null); }
        internal string GetText20 () { return Translator.GetString (StringResolver.ResolveString (-1291008392), null); }
        /// <summary>
        /// Unlike its neighbours, GetText21 passes a second resolved string to Translator.GetString
        /// in place of null. Its result therefore depends on both keys, and changing either one
        /// changes what this method returns.
        /// </summary>
        internal string GetText21 () { return Translator.GetString (StringResolver.ResolveString (-1290939193), StringResolver.ResolveString (-1291008440)); }
        /// <summary>
        /// The key pair used by GetText22 and GetText23 appears again in GetText26 and GetText27
        /// and again in GetText39 and GetText40, so these three pairs of methods return the same
        /// two texts.
        /// </summary>
        internal string GetText22 () { return Translator.GetString (StringResolver.ResolveString (-1290944164), null); }
        internal string GetText23 () { return Translator.GetString (StringResolver.ResolveString (-1290941117), null); }
        internal string GetText24 () { return Translator.GetString (StringResolver.ResolveString (-1291008426), null); }
        internal string GetText25 () { return Translator.GetString (StringResolver.ResolveString (-1291008073), null); }
        internal string GetText26 () { return Translator.GetString (StringResolver.ResolveString (-1290944164), null); }
        internal string GetText27 () { return Translator.GetString (StringResolver.ResolveString (-1290941117), null); }
        internal string GetText28 () { return Translator.GetString (StringResolver.ResolveString (-1291008128), null); }
        internal string GetText29 () { return Translator.GetString (StringResolver.ResolveString (-1291008003), null); }
        internal string GetText30 () { return Translator.GetString (StringResolver.ResolveString (-1291008060), null); }
        internal string GetText31 () { return Translator.GetString (StringResolver.ResolveString (-1291008211), null); }
        internal string GetText32 () { return Translator.GetString (StringResolver.ResolveString (-1291008194), null); }
        internal string GetText33 () { return Translator.GetString (StringResolver.ResolveString (-1291008251), null); }
        internal string GetText34 () { return Translator.GetString (StringResolver.ResolveString (-1291008149), null); }
        internal string GetText35 () { return Translator.GetString (StringResolver.ResolveString (-1291008144), null); }
        internal string GetText36 () { return Translator.GetString (StringResolver.ResolveString (-1291008852), null); }
        internal string GetText37 () { return Translator.GetString (StringResolver.ResolveString (-1291008833), null); }
        internal string GetText38 () { return Translator.GetString (StringResolver.ResolveString (-1291008872), null); }
        internal string GetText39 () { return Translator.GetString (StringResolver.ResolveString (-1290944164), null); }
        internal string GetText40 () { return Translator.GetString (StringResolver.ResolveString (-1290941117), null); }
        /// <summary>
        /// This key is passed by thirteen GetTextN methods, more than any other key in the class:
        /// GetText41, 55, 56, 59, 64, 66, 67, 70, 72, 73, 75, 79 and 81. All of them return
        /// identical text.
        /// </summary>
        internal string GetText41 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }

        /// <summary>
        /// Does no work itself and only forwards to AdvancedOperationsMainMenuLauncher.RegisterAddonForms. The sender
        /// and event arguments are ignored.
        /// </summary>
        internal void RunCommand1 (object sender, EventArgs e)
        {
            AdvancedOperationsMainMenuLauncher.RegisterAddonForms ();
        }

        /// <summary>
        /// GetText42 shares its key with GetText78 and GetText100.
        /// </summary>
        internal string GetText42 () { return Translator.GetString (StringResolver.ResolveString (-1290941362), null); }
        internal string GetText43 () { return Translator.GetString (StringResolver.ResolveString (-1291009009), null); }
        internal string GetText44 () { return Translator.GetString (StringResolver.ResolveString (-1291008998), null); }
        internal string GetText45 () { return Translator.GetString (StringResolver.ResolveString (-1291008922), null); }
        internal string GetText46 () { return Translator.GetString (StringResolver.ResolveString (-1291008940), null); }
        internal string GetText47 () { return Translator.GetString (StringResolver.ResolveString (-1291008579), null); }
        internal string GetText48 () { return Translator.GetString (StringResolver.ResolveString (-1291008640), null); }
        internal string GetText49 () { return Translator.GetString (StringResolver.ResolveString (-1291008563), null); }
        internal string GetText50 () { return Translator.GetString (StringResolver.ResolveString (-1291008726), null); }
        internal string GetText51 () { return Translator.GetString (StringResolver.ResolveString (-1291008764), null); }
        internal string GetText52 () { return Translator.GetString (StringResolver.ResolveString (-1291009363), null); }
        internal string GetText53 () { return Translator.GetString (StringResolver.ResolveString (-1291009404), null); }
        /// <summary>
        /// GetText54 shares its key with GetText82, and GetText58 shares its key with GetText84.
        /// </summary>
        internal string GetText54 () { return Translator.GetString (StringResolver.ResolveString (-1291009302), null); }
        internal string GetText55 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        internal string GetText56 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        internal string GetText57 () { return Translator.GetString (StringResolver.ResolveString (-1291009340), null); }
        internal string GetText58 () { return Translator.GetString (StringResolver.ResolveString (-1291009324), null); }
        internal string GetText59 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        /// <summary>
        /// GetText60 and GetText88 pass the same key and return the same text.
        /// </summary>
        internal string GetText60 () { return Translator.GetString (StringResolver.ResolveString (-1291009475), null); }
        internal string GetText61 () { return Translator.GetString (StringResolver.ResolveString (-1291009531), null); }

        /// <summary>
        /// Lets the user pick an invoice in an InvoiceChoiceDialog2 opened in Edit mode, then opens
        /// that invoice in an InvoiceDialog. Any response other than Gtk.ResponseType.Ok ends the
        /// handler without opening anything. That includes cancelling or closing the window, which
        /// return a different response value.
        /// </summary>
        internal void OpenInvoiceChooser (object sender, EventArgs e)
        {
            using (InvoiceChoiceDialog2 chooser = new InvoiceChoiceDialog2 (DocumentChoiceType.Edit)) {
                if (chooser.Run () != Gtk.ResponseType.Ok)
                    return;

                // Only the first selected invoice is used, and any others in a multi-selection are
                // ignored. An empty selection makes FirstOrDefault return null, and the check
                // below turns that into a silent return rather than opening an empty
                // InvoiceDialog.
                Invoice invoice = chooser.SelectedItems.FirstOrDefault ();
                if (invoice == null)
                    return;

                // The InvoiceDialog is created and run inside the chooser's using block, so the
                // chooser is disposed only after the invoice dialog closes. Both dialogs are still
                // disposed if either Run throws.
                using (InvoiceDialog invoiceDialog = new InvoiceDialog (invoice, true))
                    invoiceDialog.Run ();
            }
        }

        /// <summary>
        /// GetText62 passes the same key as GetText28 and GetText118.
        /// </summary>
        internal string GetText62 () { return Translator.GetString (StringResolver.ResolveString (-1291008128), null); }
        internal string GetText63 () { return Translator.GetString (StringResolver.ResolveString (-1291009425), null); }
        internal string GetText64 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        internal string GetText65 () { return Translator.GetString (StringResolver.ResolveString (-1291009420), null); }
        internal string GetText66 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        internal string GetText67 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        internal string GetText68 () { return Translator.GetString (StringResolver.ResolveString (-1291008211), null); }
        internal string GetText69 () { return Translator.GetString (StringResolver.ResolveString (-1291009118), null); }
        internal string GetText70 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        /// <summary>
        /// GetText71 shares its key with GetText94, and GetText74 shares its key with GetText96.
        /// </summary>
        internal string GetText71 () { return Translator.GetString (StringResolver.ResolveString (-1291009148), null); }
        internal string GetText72 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        internal string GetText73 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        internal string GetText74 () { return Translator.GetString (StringResolver.ResolveString (-1291009056), null); }
        internal string GetText75 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        /// <summary>
        /// The keys of GetText76, GetText77 and GetText78 recur in the same order in GetText98,
        /// GetText99 and GetText100, so both runs of three return matching texts.
        /// </summary>
        internal string GetText76 () { return Translator.GetString (StringResolver.ResolveString (-1291009246), null); }
        internal string GetText77 () { return Translator.GetString (StringResolver.ResolveString (-1291009272), null); }
        internal string GetText78 () { return Translator.GetString (StringResolver.ResolveString (-1290941362), null); }
        internal string GetText79 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        internal string GetText80 () { return Translator.GetString (StringResolver.ResolveString (-1291009183), null); }
        internal string GetText81 () { return Translator.GetString (StringResolver.ResolveString (-1291008782), null); }
        internal string GetText82 () { return Translator.GetString (StringResolver.ResolveString (-1291009302), null); }
        internal string GetText83 () { return Translator.GetString (StringResolver.ResolveString (-1291009287), null); }
        internal string GetText84 () { return Translator.GetString (StringResolver.ResolveString (-1291009324), null); }
        internal string GetText85 () { return Translator.GetString (StringResolver.ResolveString (-1291009185), null); }
        /// <summary>
        /// GetText86 passes the same key as GetText5 and GetText114.
        /// </summary>
        internal string GetText86 () { return Translator.GetString (StringResolver.ResolveString (-1290979234), null); }
        internal string GetText87 () { return Translator.GetString (StringResolver.ResolveString (-1290978956), null); }
        internal string GetText88 () { return Translator.GetString (StringResolver.ResolveString (-1291009475), null); }
        internal string GetText89 () { return Translator.GetString (StringResolver.ResolveString (-1291008109), null); }
        /// <summary>
        /// The keys of GetText29, GetText30 and GetText31 recur here, in order, as GetText90,
        /// GetText91 and GetText92. GetText89 just above uses a key of its own.
        /// </summary>
        internal string GetText90 () { return Translator.GetString (StringResolver.ResolveString (-1291008003), null); }
        internal string GetText91 () { return Translator.GetString (StringResolver.ResolveString (-1291008060), null); }
        internal string GetText92 () { return Translator.GetString (StringResolver.ResolveString (-1291008211), null); }
        internal string GetText93 () { return Translator.GetString (StringResolver.ResolveString (-1291009884), null); }
        internal string GetText94 () { return Translator.GetString (StringResolver.ResolveString (-1291009148), null); }
        internal string GetText95 () { return Translator.GetString (StringResolver.ResolveString (-1291009125), null); }
        internal string GetText96 () { return Translator.GetString (StringResolver.ResolveString (-1291009056), null); }
        internal string GetText97 () { return Translator.GetString (StringResolver.ResolveString (-1291009065), null); }
        internal string GetText98 () { return Translator.GetString (StringResolver.ResolveString (-1291009246), null); }
        internal string GetText99 () { return Translator.GetString (StringResolver.ResolveString (-1291009272), null); }
        internal string GetText100 () { return Translator.GetString (StringResolver.ResolveString (-1290941362), null); }
        /// <summary>
        /// GetText101 through GetText113 each pass a key that no other method in the class uses, so
        /// each one yields its own text and can be edited without affecting any other method.
        /// </summary>
        internal string GetText101 () { return Translator.GetString (StringResolver.ResolveString (-1291009906), null); }
        internal string GetText102 () { return Translator.GetString (StringResolver.ResolveString (-1291009812), null); }
        internal string GetText103 () { return Translator.GetString (StringResolver.ResolveString (-1291009798), null); }
        internal string GetText104 () { return Translator.GetString (StringResolver.ResolveString (-1291009834), null); }
        internal string GetText105 () { return Translator.GetString (StringResolver.ResolveString (-1291010024), null); }
        internal string GetText106 () { return Translator.GetString (StringResolver.ResolveString (-1291009629), null); }
        internal string GetText107 () { return Translator.GetString (StringResolver.ResolveString (-1291009642), null); }
        internal string GetText108 () { return Translator.GetString (StringResolver.ResolveString (-1291009596), null); }
        internal string GetText109 () { return Translator.GetString (StringResolver.ResolveString (-1291009583), null); }
        internal string GetText110 () { return Translator.GetString (StringResolver.ResolveString (-1291009734), null); }
        internal string GetText111 () { return Translator.GetString (StringResolver.ResolveString (-1291009782), null); }
        internal string GetText112 () { return Translator.GetString (StringResolver.ResolveString (-1291009719), null); }
        internal string GetText113 () { return Translator.GetString (StringResolver.ResolveString (-1291009705), null); }
        /// <summary>
        /// GetText114 passes the same key as GetText5 and GetText86.
        /// </summary>
        internal string GetText114 () { return Translator.GetString (StringResolver.ResolveString (-1290979234), null); }
        internal string GetText115 () { return Translator.GetString (StringResolver.ResolveString (-1291006276), null); }
        internal string GetText116 () { return Translator.GetString (StringResolver.ResolveString (-1291006326), null); }
        internal string GetText117 () { return Translator.GetString (StringResolver.ResolveString (-1291006227), null); }
        /// <summary>
        /// GetText118 passes the same key as GetText28 and GetText62, while its neighbours
        /// GetText115 to GetText122 otherwise use keys found nowhere else.
        /// </summary>
        internal string GetText118 () { return Translator.GetString (StringResolver.ResolveString (-1291008128), null); }
        internal string GetText119 () { return Translator.GetString (StringResolver.ResolveString (-1291006217), null); }
        internal string GetText120 () { return Translator.GetString (StringResolver.ResolveString (-1291006246), null); }
        internal string GetText121 () { return Translator.GetString (StringResolver.ResolveString (-1291006416), null); }
        internal string GetText122 () { return Translator.GetString (StringResolver.ResolveString (-1291006387), null); }
        /// <summary>
        /// GetText123 is the fourth method to pass this key, after GetText31, GetText68 and
        /// GetText92, so all four return the same text.
        /// </summary>
        internal string GetText123 () { return Translator.GetString (StringResolver.ResolveString (-1291008211), null); }
    }
}
