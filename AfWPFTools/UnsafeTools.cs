/*
 * Builds memory copy and memory fill delegates at run time. Each is a dynamic method of five IL
 * instructions that loads its three arguments and runs a block opcode. The Owner type ties each
 * dynamic method to that type's module and access.
 */
using System;
using System.Reflection.Emit;

namespace Braveren.AppFramework.WPF
{
	public unsafe class UnsafeTools
	{
		public unsafe delegate void MemCpyFunction(void* des, void* src, uint bytes);

		// Method used to create a function that does a memcpy
		public static UnsafeTools.MemCpyFunction GetMemCpy(Type Owner)
		{
			DynamicMethod ret = new DynamicMethod("MemCpy", typeof(void), new Type[] { typeof(void*), typeof(void*), typeof(uint) }, Owner);
			ILGenerator il = ret.GetILGenerator();

			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Ldarg_2);
			// Both pointers must cover the full byte count, and cpblk behaviour is not defined for
			// overlapping ranges.
			il.Emit(OpCodes.Cpblk);
			il.Emit(OpCodes.Ret);

			return (MemCpyFunction)ret.CreateDelegate(typeof(UnsafeTools.MemCpyFunction));
		}

		public unsafe delegate void MemSetFunction(void* des, byte value, uint bytes);

		// Method used to create a function that does a MemSet
		public static UnsafeTools.MemSetFunction GetMemSet(Type Owner)
		{
			DynamicMethod ret = new DynamicMethod("MemSet", typeof(void), new Type[] { typeof(void*), typeof(byte), typeof(uint) }, Owner);
			ILGenerator il = ret.GetILGenerator();

			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Ldarg_2);
			// initblk writes value into each of the given number of bytes, starting at des.
			il.Emit(OpCodes.Initblk);
			il.Emit(OpCodes.Ret);

			return (MemSetFunction)ret.CreateDelegate(typeof(UnsafeTools.MemSetFunction));
		}
	}
}
