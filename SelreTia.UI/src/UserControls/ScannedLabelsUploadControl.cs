using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Drawing = System.Drawing;
using DrawingImaging = System.Drawing.Imaging;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using SelreTia.Common;
using SelreTia.Common.Services;
using SelreTia.UI.Helper;
using SelreTia.UI.Converter;
using Tesseract;

namespace SelreTia.UI.UserControls;
