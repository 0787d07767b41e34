using System;
using JetBrains.Annotations;

namespace Warehouse.Business
{
    /// <summary>
    /// These attributes carry metadata only; nothing in the shown code reads their values at run
    /// time.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        /// <summary>
        /// With no argument ParameterName stays null.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute() {}

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }

    // This attribute allows R# to determine the logic of methods with a flag like CanBeNull,
    // by analyzing the source code of the method. Also auxiliary contract attribute, like NotNull,
    // become available in such methods -- for the return value and for the respective parameters.
    //
    // Example of a custom check method:
    //  [ContractAnnotation("=> null, result: canbenull notnull; else, result: notnull")]
    //  public static object CheckForNull([CanBeNull] object obj) { return obj == null ? null : obj; }
    [global::System.AttributeUsage(global::System.AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        /// <summary>
        /// The contract string is kept exactly as given; it is never parsed here.
        /// </summary>
        public ContractAnnotationAttribute([NotNull] string contract)
            : this(contract, false) {}

        /// <summary>
        /// Properties have private setters, so the values are fixed once the attribute is built.
        /// </summary>
        public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates)
        {
            Contract = contract;
            ForceFullStates = forceFullStates;
        }

        public string Contract { get; private set; }
        public bool ForceFullStates { get; private set; }
    }

    // Enhanced ASPNET MVC Support

    // The following attributes improve R# code intelligence within
    // ASPNET MVC applications.

    // ASP.NET MVC attributes

    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// The format argument is accepted and discarded; the attribute stores nothing.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute(string format)
        {
        }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaPartialViewLocationFormatAttribute(string format)
        {
        }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaViewLocationFormatAttribute(string format)
        {
        }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        public AspMvcMasterLocationFormatAttribute(string format)
        {
        }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcPartialViewLocationFormatAttribute(string format)
        {
        }
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        public AspMvcViewLocationFormatAttribute(string format)
        {
        }
    }

    // ASP.NET MVC attributes for specific action parameters

    [global::System.AttributeUsage(global::System.AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
    }

    [global::System.AttributeUsage(global::System.AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute
    {
    }

    [global::System.AttributeUsage(
        global::System.AttributeTargets.Property | global::System.AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute
    {
    }

    // WebPages attributes

    [global::System.AttributeUsage(
        global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Parameter,
        Inherited = true)]
    public sealed class HtmlElementAttributesAttribute : Attribute
    {
        /// <summary>
        /// With the parameterless constructor Name stays null despite the NotNull mark.
        /// </summary>
        public HtmlElementAttributesAttribute() {}

        public HtmlElementAttributesAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull] public string Name { get; private set; }
    }

    [global::System.AttributeUsage(
        global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Parameter,
        Inherited = true)]
    public sealed class HtmlAttributeValueAttribute : Attribute
    {
        public HtmlAttributeValueAttribute([NotNull] string name)
        {
            Name = name;
        }

        [NotNull] public string Name { get; private set; }
    }
}
