using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SmartSprinklers.Tests")]
[assembly: InternalsVisibleTo("RevitHost")]
