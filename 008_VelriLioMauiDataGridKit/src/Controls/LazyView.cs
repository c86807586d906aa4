using System.Diagnostics.CodeAnalysis;

namespace VelriLio.Maui.DataGridKit.Controls;

/// <summary>
/// Defers building its content until a handler is attached, so the inner view of type ViewType is
/// created only when this view is actually realized on screen.
/// </summary>
public class LazyView : ContentView
{
    /// <summary>
    ///  Set value of the type of the view that this instance will contain
    /// </summary>
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
    public Type? ViewType
    {
        get => (Type?)GetValue(ViewTypeProperty);
        set => SetValue(ViewTypeProperty, value);
    }

    public static readonly BindableProperty ViewTypeProperty = BindableProperty.Create(nameof(ViewType), typeof(Type), typeof(LazyView));

    /// <summary>
    ///  Create an instance of the inner content view type and store it in the Content
    /// </summary>
    public View? Realize()
    {
        // Realize is idempotent: once Content is set, later calls return the same instance and
        // never rebuild it.
        if (Content is null)
        {
            var type = ViewType;
            if (type is not null)
            {
                // ViewType must have a public parameterless constructor and derive from View,
                // otherwise this throws; the attribute on ViewType keeps that constructor from
                // being trimmed.
                Content = (View)Activator.CreateInstance(type)!;
            }
        }
        return Content;
    }

    /// <summary>
    ///  Get the inner content typed as T
    /// </summary>
    public T? Built<T>() where T : View => Content as T;

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        // Runs only when a handler is attached, not when it is removed.
        if (this.Handler is not null)
        {
            this.Realize();
        }
    }
}
