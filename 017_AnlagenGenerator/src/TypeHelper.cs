/*
 * Maps reflection Types to the integer kind codes the Variant classes use. It also converts array,
 * by-ref and pointer modifiers between Types, type-name strings and TypeModifier stacks.
 * GetTypeModifiers walks a Type from the outside in, and ParseTypeModifiers strips suffixes off
 * the end of a name, so in both the innermost modifier ends on top. ApplyTypeModifiers pops that
 * stack to rebuild the type around a base element type. GetTypeCode uses a fixed table first, then
 * falls back to codes for arrays, enums, nullables, other value types and reference types.
 */
using DeployLX.Licensing.v5;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class TypeHelper
{
    private static class KnownTypes
    {
        /// <summary>
        /// Exact-type table that GetTypeCode checks first. Its codes match the kinds the Variant
        /// subclasses pass to their base: char gives 19 in CharValue, nint 24 in NativeIntValue and
        /// object 13 in ObjectValue.
        /// </summary>
        public static readonly Dictionary<Type, int> TypeCodes = new Dictionary<Type, int>
	    {
		    {
			    typeof(object),
			    13
		    },
		    {
			    typeof(byte),
			    7
		    },
		    {
			    typeof(sbyte),
			    2
		    },
		    {
			    typeof(short),
			    4
		    },
		    {
			    typeof(int),
			    17
		    },
		    {
			    typeof(long),
			    23
		    },
		    {
			    typeof(ushort),
			    0
		    },
		    {
			    typeof(uint),
			    3
		    },
		    {
			    typeof(ulong),
			    16
		    },
		    {
			    typeof(nint),
			    24
		    },
		    {
			    typeof(nuint),
			    15
		    },
		    {
			    typeof(float),
			    21
		    },
		    {
			    typeof(double),
			    12
		    },
		    {
			    typeof(bool),
			    6
		    },
		    {
			    typeof(char),
			    19
		    },
		    {
			    typeof(string),
			    18
		    }
	    };
    }
    public static readonly Type objectType = typeof(object);

    public static readonly Type valueTypeBase = typeof(ValueType);

    public static readonly Type enumBase = typeof(Enum);

    public static readonly Type nullableDefinition = typeof(Nullable<>);

    public static readonly Type voidType = typeof(void);

    public static readonly Assembly helperAssembly = typeof(TypeHelper).Assembly;

    public static bool IsNullable(Type type)
    {
        // Only a closed Nullable<T> such as int? counts; the open Nullable<> definition is
        // excluded.
        return type.IsGenericType && !type.IsGenericTypeDefinition && type.GetGenericTypeDefinition() == TypeHelper.nullableDefinition;
    }

    public static Type GetRootElementType(Type type)
    {
        // Strips every array, by-ref and pointer layer, so int[][]* ends at int.
        while (type.HasElementType)
        {
            type = type.GetElementType();
        }
        return type;
    }

    public static Type GetUnderlyingElement(Type type)
    {
        // Removes one by-ref or pointer layer but leaves arrays alone: int* gives int, while int[]
        // stays int[].
        if (type.HasElementType && !type.IsArray)
        {
            type = type.GetElementType();
        }
        return type;
    }

    public static global::System.Collections.Generic.Stack<TypeModifier> GetTypeModifiers(Type startType)
    {
        global::System.Collections.Generic.Stack<TypeModifier> stack = new global::System.Collections.Generic.Stack<TypeModifier>();
        Type type = startType;
        // Each pass records the outermost remaining modifier and steps to its element type,
        // stopping at the first type that is none of the three. For int*[] the stack ends with the
        // pointer on top and the array beneath.
        while (true)
        {
            if (type.IsArray)
            {
                stack.Push(new TypeModifier
                {
                    kind = 0,
                    rank = type.GetArrayRank()
                });
            }
            else if (type.IsByRef)
            {
                stack.Push(new TypeModifier
                {
                    kind = 1
                });
            }
            else
            {
                if (!type.IsPointer)
                {
                    return stack;
                }
                stack.Push(new TypeModifier
                {
                    kind = 2
                });
            }
            type = type.GetElementType();
        }
    }

    public static global::System.Collections.Generic.Stack<TypeModifier> ParseTypeModifiers(string typeName)
    {
        string text = typeName;
        global::System.Collections.Generic.Stack<TypeModifier> stack = new global::System.Collections.Generic.Stack<TypeModifier>();
        // Suffixes come off the end of the name one at a time, so the modifier nearest the base
        // name is pushed last and sits on top of the stack.
        while (true)
        {
            if (text.EndsWith(StringDecoder.Decode(908753372), StringComparison.Ordinal))
            {
                stack.Push(new TypeModifier
                {
                    kind = 1
                });
                text = text.Substring(0, text.Length - 1);
            }
            else if (text.EndsWith(StringDecoder.Decode(908753348), StringComparison.Ordinal))
            {
                stack.Push(new TypeModifier
                {
                    kind = 2
                });
                text = text.Substring(0, text.Length - 1);
            }
            else if (text.EndsWith(StringDecoder.Decode(908753356), StringComparison.Ordinal))
            {
                stack.Push(new TypeModifier
                {
                    kind = 0,
                    rank = 1
                });
                // This two-character suffix always yields a rank-1 array.
                text = text.Substring(0, text.Length - 2);
            }
            else
            {
                if (!text.EndsWith(StringDecoder.Decode(908753397), StringComparison.Ordinal))
                {
                    return stack;
                }
                // In the multi-dimensional form, num counts the rank as commas plus one and num2
                // records where '[' sits. With two commas between '[' and the final character, the
                // rank is 3.
                int num = 1;
                int num2 = -1;
                for (int i = text.Length - 2; i >= 0; i--)
                {
                    char c = text[i];
                    if (c == ',')
                    {
                        num++;
                    }
                    else if (c == '[')
                    {
                        num2 = i;
                        // Setting i to -1 ends the loop once '[' is found.
                        i = -1;
                    }
                    else
                    {
                        // Any character other than ',' or '[' between the bracket and the end
                        // makes the name invalid.
                        throw new InvalidOperationException(StringDecoder.Decode(908753402));
                    }
                }
                if (num2 < 0)
                {
                    // Reached when no '[' comes before the final character.
                    throw new InvalidOperationException(StringDecoder.Decode(908753388));
                }
                text = text.Substring(0, num2);
                stack.Push(new TypeModifier
                {
                    kind = 0,
                    rank = num
                });
            }
        }
    }

    public static Type ApplyTypeModifiers(Type baseType, global::System.Collections.Generic.Stack<TypeModifier> modifiers)
    {
        Type type = baseType;
        // Pops the innermost modifier first, so each one wraps the type built so far; the caller's
        // stack is empty afterwards.
        while (modifiers.Count > 0)
        {
            TypeModifier modifier = modifiers.Pop();
            int kind = modifier.kind;
            int rank = modifier.rank;
            // Kinds other than 0, 1 and 2 are skipped without error.
            switch (kind)
            {
            case 0:
                // Rank 1 uses MakeArrayType() to get a vector such as int[]; MakeArrayType(1)
                // would give a multi-dimensional rank-1 type instead.
                if (rank == 1)
                {
                    type = type.MakeArrayType();
                }
                else
                {
                    type = type.MakeArrayType(rank);
                }
                break;
            case 1:
                type = type.MakeByRefType();
                break;
            case 2:
                type = type.MakePointerType();
                break;
            }
        }
        return type;
    }

    public static int GetTypeCode(Type type)
    {
        checked
        {
            int result;
            // A table match wins, so string gets 18 before the reference-type fallback is reached.
            if (KnownTypes.TypeCodes.TryGetValue(type, out result))
            {
                return result;
            }
            if (type.IsArray)
            {
                // Every array gets 26, whatever its element type.
                return 26;
            }
            if (type.IsValueType)
            {
                if (type.IsSubclassOf(TypeHelper.enumBase))
                {
                    // Enums are value types deriving from Enum, such as DayOfWeek, and get 14.
                    return 14;
                }
                if (TypeHelper.IsNullable(type))
                {
                    return 8;
                }
                // Remaining value types such as user structs get 22; classes and interfaces fall
                // through to 5.
                return 22;
            }
            return 5;
        }
    }

}
