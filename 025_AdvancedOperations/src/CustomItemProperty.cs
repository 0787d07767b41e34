/*
 * An item property that attaches one keyed operation property, pointing back to itself, when an
 * item is evaluated into an operation detail. When the operation is committed, it copies its
 * integer value into that operation property.
 */
using System;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

internal sealed class CustomItemProperty : ItemProperty {
    public static Guid PropertyTypeId = new Guid(StringResolver.ResolveString(-1290944460));

    public override void AfterItemEvaluate(OperationDetail operationDetail) {
        // The key check stops repeat evaluations of the same detail from adding a second entry.
        if (operationDetail.Properties.Any(o => o.Key == StringResolver.ResolveString(-1290943993)))
            return;

        operationDetail.Properties.Add(new OperationProperty {
            Key = StringResolver.ResolveString(-1290943993), SourceProperty = this
        });
    }

    public override bool AfterOperationCommit(OperationProperty property, Operation operation, OperationDetail detail) {
        // Returning true reports that the commit step succeeded for this property.
        property.IntValue = IntValue;
        return true;
    }
}
