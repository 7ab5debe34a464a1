// The start: does the phone's part with stubs/Platform, creates the real App, starts it and
// prints what its first screen holds.
using System;
using System.Threading.Tasks;
using BarcodeScanner.Platform;
using BarcodeScanner.ViewModels;
using Xamarin.Forms;

var app = PhonePlatform.Start();
var shell = (Shell)app.MainPage;

Console.WriteLine("Flyout:");
foreach (var item in shell.Items)
{
    bool isMenuItem = item.GetType().Name == "MenuShellItem";
    Console.WriteLine($"  {(isMenuItem ? "menu  " : "page  ")} {item.Title}");
}

var page = shell.CurrentPage;
var viewModel = (BarcodeHeaderListViewModel)page.BindingContext;
await Task.Delay(500);
Console.WriteLine();
Console.WriteLine($"First page: {page.Title} ({viewModel.DateFrom:yyyy-MM-dd} - {viewModel.DateTo:yyyy-MM-dd})");
if (viewModel.SearchResult.Count == 0)
    Console.WriteLine("  (no scan lists)");
foreach (var header in viewModel.SearchResult)
    Console.WriteLine($"  {header.HeaderDate}  {header.DisplayName}");
