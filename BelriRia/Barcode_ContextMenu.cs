/*
 * Holds the barcode sequence text and the menu item showing it.
 */
using MyDebug;
using AlredorBasics;
using System.Windows;
using System.Windows.Controls;

namespace BelriRia
{
  public partial class Barcode
  {
    private string barcodeSequence;
    private MenuItem sequenceMenuItem;
  }
}
