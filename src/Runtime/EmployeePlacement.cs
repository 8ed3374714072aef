/*
 * A Harmony prefix on Employee.AssignProperty first makes sure the property's idle-point array
 * holds a live transform at the employee's slot, filling empty entries with generated points, then
 * forces warp when GameService reports a requested transfer.
 */
using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.Employees;
using Il2CppScheduleOne.Property;
using HarmonyLib;
using UnityEngine;
namespace FourHire.Runtime; internal static class EmployeePlacement
{
    private static void EnsureIdlePoint(Employee employee,Property property)
    {
        if(!property)return;
        // An employee not yet listed takes slot Count, the next index.
        int slot=property.Employees.IndexOf(employee);if(slot<0)slot=property.Employees.Count;
        var points=property.EmployeeIdlePoints;if(points!=null&&slot<points.Length&&points[slot])return;
        // The array never shrinks, and checked throws instead of wrapping if slot is int.MaxValue.
        int length=Math.Max(points?.Length??0,checked(slot+1));
        var grown=new Il2CppReferenceArray<Transform>(length);
        if(points!=null)for(int i=0;i<points.Length;i++)grown[i]=points[i];
        var anchor=property.NPCSpawnPoint?property.NPCSpawnPoint:property.transform;
        for(int i=0;i<length;i++)if(!grown[i]){
            // Gaps copy existing points cyclically: with 2 points and slot 3, length is 4 and
            // empty entries 2 and 3 copy points 0 and 1.
            Transform reference=points!=null&&points.Length>0?points[i%points.Length]:anchor;if(!reference)reference=anchor;
            var go=new GameObject("4Hire employee arrival point");go.hideFlags=HideFlags.DontSave;
            go.transform.SetParent(property.transform,false);go.transform.position=reference.position;go.transform.rotation=reference.rotation;
            grown[i]=go.transform;
        }
        property.EmployeeIdlePoints=grown;
    }
    [HarmonyPatch(typeof(Employee),nameof(Employee.AssignProperty))] private static class AssignSafely
    {
        [HarmonyPrefix] static void Prefix(Employee __instance,Property prop,ref bool warp){EnsureIdlePoint(__instance,prop);if(GameService.IsRequestedTransfer(__instance,prop))warp=true;}
    }
}
