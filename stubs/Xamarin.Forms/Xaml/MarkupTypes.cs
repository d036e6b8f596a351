// Stand-in for the Xamarin.Forms XAML types that FitMate names: IMarkupExtension, XamlCompilation (allowed more
// than once, as the split HistoryPage has it on several parts), and OnPlatform<T>/On.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; }
    }
}

namespace Xamarin.Forms
{
    public sealed class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    // The value for Device.RuntimePlatform; HasValue is false when no On names it.
    [ContentProperty("Platforms")]
    public sealed class OnPlatform<T>
    {
        public IList<On> Platforms { get; } = new List<On>();

        On Match => Platforms.FirstOrDefault(o => o.Platform?.Contains(Device.RuntimePlatform) == true);

        internal bool HasValue => Match != null;

        public static implicit operator T(OnPlatform<T> onPlatform)
            => onPlatform.Match == null ? default : (T)Xaml.ValueConverter.Convert(onPlatform.Match.Value, typeof(T));
    }
}
