/*
 * Snapshot records pair display values with the native employee or property; a Site derives free
 * capacity through CapacityPolicy and wage totals from its workers.
 */
using System.Collections.Generic;
using System.Linq;
using FourHire.Core;
using MelonLoader;
using MelonLoader.Utils;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Employees;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Property;
using Il2CppScheduleOne.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
namespace FourHire.Runtime;
internal sealed record Worker(string Id,string Name,string Role,float Wage,bool Paid,Employee Native);
internal sealed record Site(string Id,string Name,int Capacity,IReadOnlyList<Worker> Workers,Property Native){
    internal int Free=>CapacityPolicy.Free(Capacity,Workers.Count);
    internal float Daily=>Workers.Sum(x=>x.Wage);
    /// <summary>
    /// Due counts only unpaid wages: wages of 100 and 50 with the second paid give 100.
    /// </summary>
    internal float Due=>Workers.Where(x=>!x.Paid).Sum(x=>x.Wage);
}
