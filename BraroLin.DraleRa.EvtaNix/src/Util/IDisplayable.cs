/*
 * Declares a single read-only DisplayName string for objects that need display text.
 */
using BraroLin.DraleRa.EvtaNix.Model;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    interface IDisplayable {  string DisplayName { get; } }
}
