/*
 * Named dictionaries mapping context names to elements, and sources to their command lists.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public class ContextDictionary : Dictionary<string, List<UIElement>>
    {
    }


    public class ActiveCommandDictionary : Dictionary<Object, ViewCommandList>
    {
    }



}
