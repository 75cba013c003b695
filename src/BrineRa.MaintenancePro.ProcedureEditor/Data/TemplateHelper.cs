/*
 * Produces independent copies of XAML resources used as templates for procedure steps. A step type
 * names its template through TemplateNameAttribute, and the resource with that key is cloned by
 * writing it out with XamlWriter and reading it back with XamlReader. The static constructor first
 * adjusts serialization. Bindings are written as their Binding markup extension instead of their
 * current values, and ItemsControl.ItemsSource is exposed to the serializer, so the copies keep
 * their data bindings.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    internal static class TemplateHelper
    {
        /// <summary>
        /// Runs before any member of the class is used, so every CopyXaml call sees these
        /// registrations. They are process-wide TypeDescriptor changes that affect all later
        /// serialization of BindingExpression and ItemsControl.
        /// </summary>
        static TemplateHelper()
        {
            Register<BindingExpression, BindingConvertor>();
            ItemsControlTypeDescriptionProvider.Register();
        }

        public static string GetTemplateForStep(IProcedureStep step)
        {
            return GetTemplateForStep(step.GetType());
        }

        /// <summary>
        /// Inherited attributes count, so a subclass without its own attribute uses its base
        /// class's template name. When several attributes are found, the first one wins; with none,
        /// the result is null.
        /// </summary>
        public static string GetTemplateForStep(Type type)
        {
            var customAttrbutes = type.GetCustomAttributes(typeof(TemplateNameAttribute), true);
            if (customAttrbutes != null && customAttrbutes.Length > 0)
                return (customAttrbutes[0] as TemplateNameAttribute).TemplateName;
            return null;
        }

        public static T GetResource<T>(string template) where T : class
        {
            return GetResource(template) as T;
        }

        /// <summary>
        /// Looks up an application-level resource by key and returns a fresh copy. Callers can then
        /// change or re-parent the result without touching the shared resource.
        /// GetResource&lt;T&gt; returns null when the copy is not a T.
        /// </summary>
        public static object GetResource(string template)
        {
            return CopyXaml(Application.Current.Resources[template]);
        }

        /// <summary>
        /// Clones by serializing to indented XAML text with no XML declaration, then parsing that
        /// text. Expression mode makes the writer hand expressions such as bindings to their type
        /// converters, here BindingConvertor, instead of writing their evaluated values.
        /// </summary>
        public static object CopyXaml(object obj)
        {
            StringBuilder sb = new StringBuilder();

            XmlWriterSettings sttings = new XmlWriterSettings();
            sttings.Indent = true;
            sttings.OmitXmlDeclaration = true;

            XamlDesignerSerializationManager manager = new XamlDesignerSerializationManager(XmlWriter.Create(sb, sttings));
            manager.XamlWriterMode = XamlWriterMode.Expression;
            XamlWriter.Save(obj, manager);

            return XamlReader.Load(XmlReader.Create(new StringReader(sb.ToString())));
        }

        /// <summary>
        /// Adds TC as the type converter of T through TypeDescriptor. Only code that asks
        /// TypeDescriptor, as the XAML serializer does, sees the converter; the type itself is
        /// unchanged.
        /// </summary>
        public static void Register<T, TC>()
        {
            TypeDescriptor.AddAttributes(typeof(T), new Attribute[] { new TypeConverterAttribute(typeof(TC)) });
        }

        /// <summary>
        /// Turns a BindingExpression back into the Binding it was created from, so the serializer
        /// writes binding markup. Only MarkupExtension is accepted as a target type; any other
        /// target goes to the base converter.
        /// </summary>
        class BindingConvertor : ExpressionConverter
        {
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(MarkupExtension))
                    return true;
                return false;
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(MarkupExtension))
                {
                    var binding = value as BindingExpression;
                    // When MarkupExtension is the target, any value other than a BindingExpression
                    // throws.
                    if (value is BindingExpression == false)
                    {
                        throw new Exception();
                    }
                    return binding.ParentBinding;
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        public class ItemsControlTypeDescriptionProvider : TypeDescriptionProvider
        {
            /// <summary>
            /// Captured before this provider is registered, so base calls reach the original
            /// provider rather than this one and cannot recurse.
            /// </summary>
            static readonly TypeDescriptionProvider defaultTypeProvider
               = TypeDescriptor.GetProvider(typeof(ItemsControl));

            public ItemsControlTypeDescriptionProvider() : base(defaultTypeProvider) { }

            public static void Register()
            {
                TypeDescriptor.AddProvider(
                   new ItemsControlTypeDescriptionProvider(),
                   typeof(ItemsControl));
            }

            /// <summary>
            /// Only descriptors requested for an instance are wrapped; type-level requests, where
            /// instance is null, get the default descriptor.
            /// </summary>
            public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
            {
                ICustomTypeDescriptor td = base.GetTypeDescriptor(objectType, instance);
                if (instance != null)
                {
                    return new ItemsControlCustomTypeDescriptor(td);
                }
                return td;
            }
        }

        internal class ItemsControlCustomTypeDescriptor : CustomTypeDescriptor
        {
            public ItemsControlCustomTypeDescriptor(
               ICustomTypeDescriptor parent) : base(parent) { }

            public override PropertyDescriptorCollection GetProperties()
            {
                // Collections from the base descriptor may be read-only, so they are copied into a
                // new collection that allows Add and Remove.
                PropertyDescriptorCollection pdc =
                   new PropertyDescriptorCollection(
                      base.GetProperties().Cast<PropertyDescriptor>().ToArray());
                return ConvertProperties(pdc);
            }

            public override PropertyDescriptorCollection GetProperties(
               Attribute[] attributes)
            {
                PropertyDescriptorCollection pdc =
                   new PropertyDescriptorCollection(
                      base.GetProperties(attributes).Cast<PropertyDescriptor>().ToArray());
                return ConvertProperties(pdc);
            }

            /// <summary>
            /// Replaces ItemsSource with a descriptor marked Visible for designer serialization and
            /// given a default value of "", so the serializer treats ItemsSource as a property to
            /// write. Find is case-sensitive here; if ItemsSource is absent, the collection is
            /// returned unchanged.
            /// </summary>
            private PropertyDescriptorCollection ConvertProperties(
               PropertyDescriptorCollection pdc)
            {
                PropertyDescriptor pd = pdc.Find("ItemsSource", false);
                if (pd != null)
                {
                    PropertyDescriptor cpd = TypeDescriptor.CreateProperty(
                       typeof(ItemsControl),
                       pd,
                       new Attribute[]{
                          new DesignerSerializationVisibilityAttribute(
                             DesignerSerializationVisibility.Visible),
                          new DefaultValueAttribute("")
                       }
                    );
                    pdc.Add(cpd);
                    pdc.Remove(pd);
                }
                return pdc;
            }
        }
    }
}
