/*
 * Builds the rich text editor's theme resources in code: toolbar item styles, color-picker
 * templates with their selector, dialog header, footer, button and content styles, and the editor
 * style. Each keyed style is added before any lookup of it, because lookups search this dictionary
 * first.
 */
#pragma warning disable
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Telerik.Theming.Telerik.Styles
{
    public partial class RichTextEditor : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        private void InitializeComponent()
        {
            var dialogShadow = new Shadow
            {
                Offset = new Point(0d, 4d),
                Radius = 5f,
                Opacity = 0.04f
            };
            Add("RichTextEditorDialogShadow", dialogShadow);

            var listPickerToolbarItemViewStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorListPickerToolbarItemView))
            {
                BasedOn = (Style)FindStaticResource("ButtonToolbarItemViewBaseStyle")
            };
            Add("RichTextEditorListPickerToolbarItemViewStyle", listPickerToolbarItemViewStyle);

            var implicitListPickerToolbarItemViewStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorListPickerToolbarItemView))
            {
                BasedOn = (Style)FindStaticResource("RichTextEditorListPickerToolbarItemViewStyle")
            };
            Add(implicitListPickerToolbarItemViewStyle);

            var implicitListPickerToolbarItemViewContentStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorListPickerToolbarItemViewContent))
            {
                BasedOn = (Style)FindStaticResource("DropDownButtonToolbarItemViewContentStyle")
            };
            Add(implicitListPickerToolbarItemViewContentStyle);

            Add("RichTextEditorNullColorPickerToolbarItemItemTemplate", new DataTemplate(LoadNullColorPickerToolbarItemTemplate));
            Add("RichTextEditorColorPickerToolbarItemItemTemplate", new DataTemplate(LoadColorPickerToolbarItemTemplate));
            Add("RichTextEditorWhiteColorPickerToolbarItemItemTemplate", new DataTemplate(LoadWhiteColorPickerToolbarItemTemplate));

            var colorPickerItemTemplateSelector = new global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorColorPickerItemTemplateSelector
            {
                ItemTemplate = (DataTemplate)FindStaticResource("RichTextEditorColorPickerToolbarItemItemTemplate"),
                NullTemplate = (DataTemplate)FindStaticResource("RichTextEditorNullColorPickerToolbarItemItemTemplate"),
                WhiteTemplate = (DataTemplate)FindStaticResource("RichTextEditorWhiteColorPickerToolbarItemItemTemplate")
            };
            Add("RichTextEditorColorPickerItemTemplateSelector", colorPickerItemTemplateSelector);

            var colorPickerToolbarItemViewStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorColorPickerToolbarItemView))
            {
                BasedOn = (Style)FindStaticResource("ButtonToolbarItemViewBaseStyle")
            };
            colorPickerToolbarItemViewStyle.Setters.Add(new Setter
            {
                Property = global::Telerik.Maui.Controls.ListPickerButtonToolbarItemView.ItemTemplateProperty,
                Value = FindStaticResource("RichTextEditorColorPickerItemTemplateSelector")
            });
            Add("RichTextEditorColorPickerToolbarItemViewStyle", colorPickerToolbarItemViewStyle);

            var implicitColorPickerToolbarItemViewStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorColorPickerToolbarItemView))
            {
                BasedOn = (Style)FindStaticResource("RichTextEditorColorPickerToolbarItemViewStyle"),
                ApplyToDerivedTypes = true
            };
            Add(implicitColorPickerToolbarItemViewStyle);

            var implicitColorPickerToolbarItemViewContentStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorColorPickerToolbarItemViewContent))
            {
                BasedOn = (Style)FindStaticResource("DropDownButtonToolbarItemViewContentStyle")
            };
            Add(implicitColorPickerToolbarItemViewContentStyle);

            var dialogHeaderStyle = new Style(typeof(global::Telerik.Maui.Controls.RadBorder));
            dialogHeaderStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadSurfaceColor") });
            dialogHeaderStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorder.BorderColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadBorderColor") });
            dialogHeaderStyle.Setters.Add(new Setter
            {
                Property = global::Telerik.Maui.Controls.RadBorder.BorderThicknessProperty,
                Value = OnPlatform(defaultValue: new Thickness(0d, 0d, 0d, 1d), android: new Thickness(0d), iOS: new Thickness(0d))
            });
            dialogHeaderStyle.Setters.Add(new Setter { Property = VisualElement.MinimumHeightRequestProperty, Value = 0d });
            dialogHeaderStyle.Setters.Add(new Setter
            {
                Property = TemplatedView.PaddingProperty,
                Value = OnPlatform(defaultValue: new Thickness(16d, 12d), android: new Thickness(0d))
            });
            Add("RichTextEditorDialogHeaderStyle", dialogHeaderStyle);

            var dialogFooterStyle = new Style(typeof(global::Telerik.Maui.Controls.RadBorder));
            dialogFooterStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Transparent });
            dialogFooterStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorder.BorderColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadBorderColor") });
            dialogFooterStyle.Setters.Add(new Setter
            {
                Property = global::Telerik.Maui.Controls.RadBorder.BorderThicknessProperty,
                Value = OnPlatform(defaultValue: new Thickness(0d, 1d, 0d, 0d), android: new Thickness(0d), iOS: new Thickness(0d))
            });
            dialogFooterStyle.Setters.Add(new Setter
            {
                Property = VisualElement.MinimumHeightRequestProperty,
                Value = OnPlatform(android: 0d, iOS: 0d)
            });
            dialogFooterStyle.Setters.Add(new Setter
            {
                Property = TemplatedView.PaddingProperty,
                Value = OnPlatform(defaultValue: new Thickness(8d), android: new Thickness(16d, 0d), iOS: new Thickness(16d))
            });
            dialogFooterStyle.Setters.Add(new Setter
            {
                Property = View.MarginProperty,
                Value = OnPlatform(android: new Thickness(8d))
            });
            Add("RichTextEditorDialogFooterStyle", dialogFooterStyle);

            var dialogOkButtonStyle = new Style(typeof(global::Telerik.Maui.Controls.RadButton))
            {
                BasedOn = (Style)FindStaticResource("RadPrimaryButtonStyle")
            };
            dialogOkButtonStyle.Setters.Add(new Setter
            {
                Property = View.HorizontalOptionsProperty,
                Value = OnPlatform(defaultValue: LayoutOptions.Fill, macCatalyst: LayoutOptions.End, winUI: LayoutOptions.End)
            });
            dialogOkButtonStyle.Setters.Add(new Setter
            {
                Property = View.VerticalOptionsProperty,
                Value = OnPlatform(defaultValue: LayoutOptions.Fill, macCatalyst: LayoutOptions.End, winUI: LayoutOptions.End)
            });
            dialogOkButtonStyle.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadPrimaryColor") });
            dialogOkButtonStyle.Setters.Add(new Setter
            {
                Property = Button.PaddingProperty,
                Value = OnPlatform(android: new Thickness(9d, 5d), iOS: new Thickness(9d, 6.5d))
            });
            dialogOkButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d) });
            Add("RichTextEditorDialogOkButtonStyle", dialogOkButtonStyle);

            var dialogCancelButtonStyle = new Style(typeof(global::Telerik.Maui.Controls.RadButton))
            {
                BasedOn = (Style)FindStaticResource("RadButtonStyle")
            };
            dialogCancelButtonStyle.Setters.Add(new Setter
            {
                Property = View.HorizontalOptionsProperty,
                Value = OnPlatform(defaultValue: LayoutOptions.Fill, macCatalyst: LayoutOptions.End, winUI: LayoutOptions.End)
            });
            dialogCancelButtonStyle.Setters.Add(new Setter
            {
                Property = View.VerticalOptionsProperty,
                Value = OnPlatform(defaultValue: LayoutOptions.Fill, macCatalyst: LayoutOptions.End, winUI: LayoutOptions.End)
            });
            dialogCancelButtonStyle.Setters.Add(new Setter
            {
                Property = global::Telerik.Maui.Controls.RadButton.BorderThicknessProperty,
                Value = OnPlatform(android: new Thickness(1d))
            });
            dialogCancelButtonStyle.Setters.Add(new Setter
            {
                Property = Button.PaddingProperty,
                Value = OnPlatform(android: new Thickness(9d, 5d), iOS: new Thickness(9d, 6.5d))
            });
            dialogCancelButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d) });
            Add("RichTextEditorDialogCancelButtonStyle", dialogCancelButtonStyle);

            Add("RichTextEditorHyperlinkDialogTemplate", new ControlTemplate(LoadHyperlinkDialogTemplate));

            var hyperlinkDialogContentStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorHyperlinkDialogToolbarItemViewContent));
            hyperlinkDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorderContentView.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadSurfaceAltColor") });
            hyperlinkDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorderContentView.BorderColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadBorderColor") });
            hyperlinkDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorderContentView.BorderThicknessProperty, Value = new Thickness(1d) });
            hyperlinkDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorderContentView.CornerRadiusProperty, Value = new Thickness(0d) });
            hyperlinkDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorDialogToolbarItemViewContent.HeaderStyleProperty, Value = FindStaticResource("RichTextEditorDialogHeaderStyle") });
            hyperlinkDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorDialogToolbarItemViewContent.FooterStyleProperty, Value = FindStaticResource("RichTextEditorDialogFooterStyle") });
            hyperlinkDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorDialogToolbarItemViewContent.OkButtonStyleProperty, Value = FindStaticResource("RichTextEditorDialogOkButtonStyle") });
            hyperlinkDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorDialogToolbarItemViewContent.CancelButtonStyleProperty, Value = FindStaticResource("RichTextEditorDialogCancelButtonStyle") });
            hyperlinkDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadCompositeContentView.ControlTemplateProperty, Value = FindStaticResource("RichTextEditorHyperlinkDialogTemplate") });
            Add("RichTextEditorHyperlinkDialogContentStyle", hyperlinkDialogContentStyle);

            var implicitHyperlinkDialogContentStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorHyperlinkDialogToolbarItemViewContent))
            {
                BasedOn = (Style)FindStaticResource("RichTextEditorHyperlinkDialogContentStyle"),
                ApplyToDerivedTypes = true
            };
            Add(implicitHyperlinkDialogContentStyle);

            Add("RichTextEditorImageDialogTemplate", new ControlTemplate(LoadImageDialogTemplate));

            var imageDialogPickButtonStyle = new Style(typeof(global::Telerik.Maui.Controls.RadButton))
            {
                BasedOn = (Style)FindStaticResource("RadButtonStyle")
            };
            imageDialogPickButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = global::Telerik.Maui.TelerikFont.Name });
            imageDialogPickButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 16d });
            imageDialogPickButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 30d });
            imageDialogPickButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 30d });
            imageDialogPickButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 4 });
            imageDialogPickButtonStyle.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(0d) });
            imageDialogPickButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4d) });
            imageDialogPickButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            imageDialogPickButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End });
            Add("RichTextEditorImageDialogPickButtonStyle", imageDialogPickButtonStyle);

            var imageDialogContentStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorImageDialogToolbarItemViewContent));
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorderContentView.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadSurfaceAltColor") });
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorderContentView.BorderColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadBorderColor") });
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorderContentView.BorderThicknessProperty, Value = new Thickness(1d) });
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadBorderContentView.CornerRadiusProperty, Value = new Thickness(0d) });
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorDialogToolbarItemViewContent.HeaderStyleProperty, Value = FindStaticResource("RichTextEditorDialogHeaderStyle") });
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorDialogToolbarItemViewContent.FooterStyleProperty, Value = FindStaticResource("RichTextEditorDialogFooterStyle") });
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorDialogToolbarItemViewContent.OkButtonStyleProperty, Value = FindStaticResource("RichTextEditorDialogOkButtonStyle") });
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorDialogToolbarItemViewContent.CancelButtonStyleProperty, Value = FindStaticResource("RichTextEditorDialogCancelButtonStyle") });
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorImageDialogToolbarItemViewContent.PickButtonStyleProperty, Value = FindStaticResource("RichTextEditorImageDialogPickButtonStyle") });
            imageDialogContentStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadCompositeContentView.ControlTemplateProperty, Value = FindStaticResource("RichTextEditorImageDialogTemplate") });
            Add("RichTextEditorImageDialogContentStyle", imageDialogContentStyle);

            var implicitImageDialogContentStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RichTextEditorImageDialogToolbarItemViewContent))
            {
                BasedOn = (Style)FindStaticResource("RichTextEditorImageDialogContentStyle"),
                ApplyToDerivedTypes = true
            };
            Add(implicitImageDialogContentStyle);

            var toolbarStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RadRichTextEditorToolbar))
            {
                BasedOn = (Style)FindStaticResource("RadToolbarStyle")
            };
            Add("RadRichTextEditorToolbarStyle", toolbarStyle);

            var implicitToolbarStyle = new Style(typeof(global::Telerik.Maui.Controls.RichTextEditor.RadRichTextEditorToolbar))
            {
                BasedOn = (Style)FindStaticResource("RadRichTextEditorToolbarStyle")
            };
            Add(implicitToolbarStyle);

            var richTextEditorStyle = new Style(typeof(global::Telerik.Maui.Controls.RadRichTextEditor));
            richTextEditorStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadRichTextEditor.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadSurfaceAltColor") });
            richTextEditorStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadRichTextEditor.DefaultTextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadOnAppSurfaceColor") });
            richTextEditorStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadRichTextEditor.BorderColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadBorderColor") });
            richTextEditorStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadRichTextEditor.BorderThicknessProperty, Value = new Thickness(1d) });
            richTextEditorStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadRichTextEditor.DefaultHyperlinkTextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadRichTextEditorHyperlinkTextColor") });
            richTextEditorStyle.Setters.Add(new Setter { Property = global::Telerik.Maui.Controls.RadRichTextEditor.DefaultHyperlinkVisitedTextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("RadRichTextEditorHyperlinkVisitedTextColor") });
            Add("RadRichTextEditorStyle", richTextEditorStyle);

            var implicitRichTextEditorStyle = new Style(typeof(global::Telerik.Maui.Controls.RadRichTextEditor))
            {
                BasedOn = (Style)FindStaticResource("RadRichTextEditorStyle")
            };
            Add(implicitRichTextEditorStyle);
        }

        private object FindStaticResource(string key)
        {
            if (TryGetValue(key, out var value))
                return value;
            // Falls back to application resources, which supply base keys such as
            // "RadButtonStyle"; a key found in neither place throws.
            if (Application.Current?.Resources.TryGetValue(key, out value) == true)
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private static object OnPlatform(object defaultValue = null, object android = null, object iOS = null, object winUI = null, object macCatalyst = null)
        {
            var platform = DeviceInfo.Platform;
            object value = null;
            if (platform == DevicePlatform.Android)
                value = android;
            else if (platform == DevicePlatform.iOS)
                value = iOS;
            else if (platform == DevicePlatform.WinUI)
                value = winUI;
            else if (platform == DevicePlatform.MacCatalyst)
                value = macCatalyst;
            // An unlisted platform or a null entry takes the default, so OnPlatform(android: 0d,
            // iOS: 0d) yields null on WinUI.
            return value ?? defaultValue;
        }
    }
}
