// Stand-in for the MAUI community toolkit's XAML namespace: the app's XAML names the toolkit by
// this URI, which resolves here to the stand-in converters and behaviours.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
