using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SelreTia.Common.Services;
using SelreTia.Common;
using SelreTia.UI.Helper;
using Microsoft.AspNetCore.SignalR.Client;
using SelreTia.UI.Converter;

namespace SelreTia.UI.UserControls;
