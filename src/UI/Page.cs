/*
 * Enumerates UI pages, including the source, destination, employee and wage-property choosers.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
namespace FourHire.UI;
internal enum Page { Network, Hire, Move, Wages, Rules, ChooseSource, ChooseDestination, ChooseEmployees, ChooseWageProperty }
