/*
 * Static helpers that convert, search, filter, walk and compare both non-generic IList/IEnumerable
 * collections and generic ones, plus a sub-range view. Most methods that take a non-generic
 * collection first try the matching generic interface on the same object and use a typed loop when
 * that works; otherwise each element is cast to TElement as it is read. Methods that return
 * IEnumerable are iterators, so their argument checks and reads run only when the result is
 * enumerated, and again on each new enumeration. Set operations test membership with Contains,
 * keep duplicates, and keep input order. SubList returns a ListRange, a fixed-length window that
 * reads and writes through to the list it wraps.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Melretro.SQLsafe.Common.Helpers
{
    public static class ListHelper
    {
        /// <summary>
        /// Copies a non-generic list into a new TElement array of the same length, position by
        /// position. An item that is not a TElement is not rejected: its slot keeps
        /// default(TElement), so [1, "a", 3] with TElement int becomes [1, 0, 3].
        /// </summary>
        public static TElement[] ToArray<TElement>(IList list)
        {
            TElement[] array = new TElement[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                // A null item also fails the is test and stays default, which for reference types
                // is null anyway.
                array[i] = list[i] is TElement ? (TElement)list[i] : default(TElement);
            }

            return array;
        }

        /// <summary>
        /// Sizes the array from Count before enumerating, then fills it in the collection's
        /// enumeration order.
        /// </summary>
        public static TElement[] ToArray2<TElement>(ICollection<TElement> list)
        {
            TElement[] array = new TElement[list.Count];
            int i = 0;
            foreach (TElement item in list)
            {
                array[i] = item;
                i++;
            }

            return array;
        }

        /// <summary>
        /// Builds a new TList through its parameterless constructor and adds each element in list
        /// order. The elements themselves are not cloned, so reference-type items are shared by
        /// both lists.
        /// </summary>
        public static TList ShallowCopy<TList, TElement>(IList list) where TList : IList<TElement>, new()
        {
            ArgumentHelper.AssertNotNull(list, "list");

            TList newList = new TList();
            // When the list also implements IList<TElement>, this typed loop reads elements
            // without any conversion.
            var elements = list as IList<TElement>;
            if (elements != null)
            {
                foreach (TElement element in elements)
                {
                    newList.Add(element);
                }
            }
            else
            {
                // Because the foreach variable is typed, C# casts every item to TElement, so an
                // item of another type throws InvalidCastException and the partly filled newList
                // is never returned.
                foreach (TElement element in list)
                {
                    newList.Add(element);
                }
            }

            return newList;
        }

        /// <summary>
        /// Appends every element of enumerable to list in order, using the same typed-then-cast
        /// pattern as ShallowCopy. If a cast fails in the second loop, the elements added before it
        /// stay in list.
        /// </summary>
        public static void AddRange<TElement>(IList<TElement> list, IEnumerable enumerable)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");

            var elements = enumerable as IEnumerable<TElement>;
            if (elements != null)
            {
                foreach (TElement element in elements)
                {
                    list.Add(element);
                }
            }
            else
            {
                foreach (TElement element in enumerable)
                {
                    list.Add(element);
                }
            }
        }

        /// <summary>
        /// Appends the items in argument order, so AddRange(list, 1, 2, 3) adds 1, then 2, then 3.
        /// </summary>
        public static void AddRange<TElement>(IList<TElement> list, params TElement[] items)
        {
            ArgumentHelper.AssertNotNull(list, "list");

            foreach (TElement item in items)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Lazily converts each element with converter, in enumeration order. As an iterator, even
        /// the argument checks below run only on the first MoveNext, not when Map is called.
        /// </summary>
        public static IEnumerable<TOutput> Map<TInput, TOutput>(IEnumerable enumerable, Converter<TInput, TOutput> converter)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(converter, "converter");

            // Using IEnumerable<TInput> when the object implements it avoids the per-item cast
            // that the second loop needs.
            var elements = enumerable as IEnumerable<TInput>;
            if (elements != null)
            {
                foreach (TInput item in elements)
                {
                    yield return converter(item);
                }
            }
            else
            {
                // foreach casts each item to TInput before converter sees it.
                foreach (TInput item in enumerable)
                {
                    yield return converter(item);
                }
            }
        }

        /// <summary>
        /// Index-based variant for non-generic lists. Count is read once when enumeration starts,
        /// so the loop covers only the indices that existed at that point.
        /// </summary>
        public static IEnumerable<TOutput> Map<TInput, TOutput>(IList list, Converter<TInput, TOutput> converter)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(converter, "converter");

            int count = list.Count;
            var elements = list as IList<TInput>;
            if (elements != null)
            {
                for (int i = 0; i < count; i++)
                {
                    yield return converter(elements[i]);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    // An element of another type throws InvalidCastException only when it is
                    // reached, after the earlier results have already been yielded.
                    yield return converter((TInput)list[i]);
                }
            }
        }

        /// <summary>
        /// Generic counterpart of Map: converts each element lazily and in order, with the checks
        /// deferred until enumeration.
        /// </summary>
        public static IEnumerable<TOutput> Map2<TInput, TOutput>(IEnumerable<TInput> enumerable, Converter<TInput, TOutput> converter)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(converter, "converter");

            var elements = enumerable as IEnumerable<TInput>;
            if (elements != null)
            {
                foreach (TInput item in elements)
                {
                    yield return converter(item);
                }
            }
            else
            {
                foreach (TInput item in enumerable)
                {
                    yield return converter(item);
                }
            }
        }

        /// <summary>
        /// Index-based generic variant. As in Map over IList, Count is captured once at the start
        /// of enumeration.
        /// </summary>
        public static IEnumerable<TOutput> Map2<TInput, TOutput>(IList<TInput> list, Converter<TInput, TOutput> converter)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(converter, "converter");

            int count = list.Count;
            var elements = list as IList<TInput>;
            if (elements != null)
            {
                for (int i = 0; i < count; i++)
                {
                    yield return converter(elements[i]);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    yield return converter(list[i]);
                }
            }
        }

        /// <summary>
        /// Returns true at the first element that match accepts and stops calling match after it.
        /// An empty sequence gives false.
        /// </summary>
        public static bool Exists<TElement>(IEnumerable enumerable, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(match, "match");

            var elements = enumerable as IEnumerable<TElement>;
            if (elements != null)
            {
                foreach (TElement item in elements)
                {
                    if (match(item))
                    {
                        return true;
                    }
                }
            }
            else
            {
                foreach (TElement item in enumerable)
                {
                    if (match(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Index-based Exists. Elements after the first match are neither read nor cast.
        /// </summary>
        public static bool Exists<TElement>(IList list, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(match, "match");

            int count = list.Count;
            var elements = list as IList<TElement>;
            if (elements != null)
            {
                for (int i = 0; i < count; i++)
                {
                    if (match(elements[i]))
                    {
                        return true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    if (match((TElement)list[i]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first matching element, or default(TElement) if nothing matches. A match
        /// whose value equals the default (0, null) therefore looks the same as no match, while
        /// FindIndex tells the two apart.
        /// </summary>
        public static TElement Find<TElement>(IEnumerable enumerable, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(match, "match");

            var elements = enumerable as IEnumerable<TElement>;
            if (elements != null)
            {
                foreach (TElement item in elements)
                {
                    if (match(item))
                    {
                        return item;
                    }
                }
            }
            else
            {
                foreach (TElement item in enumerable)
                {
                    if (match(item))
                    {
                        return item;
                    }
                }
            }

            return default(TElement);
        }

        /// <summary>
        /// Same search over a list by index. Each element is cast once, and the cast value is both
        /// what match sees and what is returned.
        /// </summary>
        public static TElement Find<TElement>(IList list, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(match, "match");

            int count = list.Count;
            var elements = list as IList<TElement>;
            if (elements != null)
            {
                for (int i = 0; i < count; i++)
                {
                    if (match(elements[i]))
                    {
                        return elements[i];
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    var element = (TElement)list[i];
                    if (match(element))
                    {
                        return element;
                    }
                }
            }

            return default(TElement);
        }

        /// <summary>
        /// Returns the zero-based position of the first match, or -1. Example: [3, 8, 5] with x
        /// =&gt; x &gt; 4 returns 1.
        /// </summary>
        public static int FindIndex<TElement>(IList list, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(match, "match");

            int count = list.Count;
            var elements = list as IList<TElement>;
            if (elements != null)
            {
                for (int i = 0; i < count; i++)
                {
                    if (match(elements[i]))
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    if (match((TElement)list[i]))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans from startIndex to the end. startIndex is passed to ArgumentHelper together with
        /// the list before any element is read.
        /// </summary>
        public static int FindIndex<TElement>(IList list, int startIndex, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotOutOfRange(list, startIndex, "startIndex");
            ArgumentHelper.AssertNotNull(match, "match");

            int count = list.Count;
            var elements = list as IList<TElement>;
            if (elements != null)
            {
                for (int i = startIndex; i < count; i++)
                {
                    if (match(elements[i]))
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = startIndex; i < count; i++)
                {
                    if (match((TElement)list[i]))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans the window of count elements that starts at startIndex. Both ends go to
        /// ArgumentHelper: for startIndex 2 and count 3, the check covers index 4, end is 5, and
        /// the loop visits 2, 3 and 4. Returned indices are positions in the whole list, not in the
        /// window.
        /// </summary>
        public static int FindIndex<TElement>(IList list, int startIndex, int count, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotOutOfRange(list, startIndex, "startIndex");
            ArgumentHelper.AssertNotOutOfRange(list, startIndex + count - 1, "count");
            ArgumentHelper.AssertNotNull(match, "match");

            var elements = list as IList<TElement>;
            int end = startIndex + count;
            if (elements != null)
            {
                for (int i = startIndex; i < end; i++)
                {
                    if (match(elements[i]))
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = startIndex; i < end; i++)
                {
                    if (match((TElement)list[i]))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Lazily yields the elements that match accepts, in order. match runs only as the caller
        /// advances, so a caller that stops early leaves the remaining elements untested.
        /// </summary>
        public static IEnumerable<TElement> Filter<TElement>(IEnumerable enumerable, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(match, "match");

            var elements = enumerable as IEnumerable<TElement>;
            if (elements != null)
            {
                foreach (TElement item in elements)
                {
                    if (match(item))
                    {
                        yield return item;
                    }
                }
            }
            else
            {
                foreach (TElement item in enumerable)
                {
                    if (match(item))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// List variant of Filter. It reads by index with Count captured at the start of
        /// enumeration, and casts each element before match sees it.
        /// </summary>
        public static IEnumerable<TElement> Filter<TElement>(IList list, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(match, "match");

            int index;
            int count = list.Count;
            var elements = list as IList<TElement>;
            if (elements != null)
            {
                for (index = 0; index < count; index++)
                {
                    TElement item = elements[index];
                    if (match(item))
                    {
                        yield return item;
                    }
                }
            }
            else
            {
                for (index = 0; index < count; index++)
                {
                    var item = (TElement)list[index];
                    if (match(item))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Filter for a generic sequence, with the same lazy, in-order behavior.
        /// </summary>
        public static IEnumerable<TElement> Filter2<TElement>(IEnumerable<TElement> enumerable, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(match, "match");

            var elements = enumerable as IEnumerable<TElement>;
            if (elements != null)
            {
                foreach (TElement item in elements)
                {
                    if (match(item))
                    {
                        yield return item;
                    }
                }
            }
            else
            {
                foreach (TElement item in enumerable)
                {
                    if (match(item))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Filter for a generic list, reading by index up to the Count taken when enumeration
        /// starts.
        /// </summary>
        public static IEnumerable<TElement> Filter2<TElement>(IList<TElement> list, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(match, "match");

            int index;
            int count = list.Count;
            var elements = list;
            if (elements != null)
            {
                for (index = 0; index < count; index++)
                {
                    TElement item = elements[index];
                    if (match(item))
                    {
                        yield return item;
                    }
                }
            }
            else
            {
                for (index = 0; index < count; index++)
                {
                    TElement item = list[index];
                    if (match(item))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the index of every matching element, in ascending order. Example: ["a", "bb",
        /// "c"] with s =&gt; s.Length == 1 yields 0, then 2.
        /// </summary>
        public static IEnumerable<int> FilterIndex<TElement>(IList list, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(match, "match");

            int index;
            int count = list.Count;
            var elements = list as IList<TElement>;
            if (elements != null)
            {
                for (index = 0; index < count; index++)
                {
                    if (match(elements[index]))
                    {
                        yield return index;
                    }
                }
            }
            else
            {
                for (index = 0; index < count; index++)
                {
                    if (match((TElement)list[index]))
                    {
                        yield return index;
                    }
                }
            }
        }

        /// <summary>
        /// A plain sequence cannot be walked backward, so this reads the whole sequence, calls
        /// match on every element and keeps the latest match. Returns default(TElement) when
        /// nothing matches.
        /// </summary>
        public static TElement FindLast<TElement>(IEnumerable enumerable, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(match, "match");

            TElement lastMatch = default(TElement);

            var elements = enumerable as IEnumerable<TElement>;
            if (elements != null)
            {
                foreach (TElement element1 in elements)
                {
                    if (match(element1))
                    {
                        lastMatch = element1;
                    }
                }
            }
            else
            {
                foreach (TElement element in enumerable)
                {
                    if (match(element))
                    {
                        lastMatch = element;
                    }
                }
            }

            return lastMatch;
        }

        /// <summary>
        /// Walks backward from the end and returns at the first match it finds, so match is never
        /// called on the elements before that match.
        /// </summary>
        public static TElement FindLast<TElement>(IList list, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(match, "match");

            TElement item;
            var elements = list as IList<TElement>;
            if (elements != null)
            {
                // index starts at Count and is pre-decremented, so the first read is at Count - 1
                // and the last at 0. An empty list skips the loop and falls through to the
                // default.
                int index = elements.Count;
                while (index > 0)
                {
                    item = elements[--index];
                    if (match(item))
                    {
                        return item;
                    }
                }
            }
            else
            {
                int index = list.Count;
                while (index > 0)
                {
                    item = (TElement)list[--index];
                    if (match(item))
                    {
                        return item;
                    }
                }
            }

            return default(TElement);
        }

        /// <summary>
        /// Returns the index of the last match, or -1, using the same pre-decrement walk. For [4,
        /// 7, 4] and x =&gt; x == 4 it returns 2.
        /// </summary>
        public static int FindLastIndex<TElement>(IList list, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(match, "match");

            var elements = list as IList<TElement>;
            if (elements != null)
            {
                int index = elements.Count;
                while (index > 0)
                {
                    if (match(elements[--index]))
                    {
                        return index;
                    }
                }
            }
            else
            {
                int index = list.Count;
                while (index > 0)
                {
                    if (match((TElement)list[--index]))
                    {
                        return index;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans from startIndex down to index 0 inclusive. Elements after startIndex are ignored.
        /// </summary>
        public static int FindLastIndex<TElement>(IList list, int startIndex, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotOutOfRange(list, startIndex, "startIndex");
            ArgumentHelper.AssertNotNull(match, "match");

            var elements = list as IList<TElement>;
            if (elements != null)
            {
                for (int i = startIndex; i > -1; i--)
                {
                    if (match(elements[i]))
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = startIndex; i > -1; i--)
                {
                    if (match((TElement)list[i]))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Scans count elements backward from startIndex. end = startIndex - count is exclusive:
        /// startIndex 5 and count 3 give end 2 and visit 5, 4 and 3. count is checked against 0 and
        /// startIndex + 1, the number of positions from startIndex down to 0.
        /// </summary>
        public static int FindLastIndex<TElement>(IList list, int startIndex, int count, Predicate<TElement> match)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotOutOfRange(list, startIndex, "startIndex");
            ArgumentHelper.AssertNotOutOfRange(count, 0, startIndex + 1, "count");
            ArgumentHelper.AssertNotNull(match, "match");

            var elements = list as IList<TElement>;
            int end = startIndex - count;
            if (elements != null)
            {
                for (int i = startIndex; i > end; i--)
                {
                    if (match(elements[i]))
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = startIndex; i > end; i--)
                {
                    if (match((TElement)list[i]))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Calls action on each element in enumeration order; foreach casts every element to
        /// TElement first.
        /// </summary>
        public static void ForEach<TElement>(IEnumerable enumerable, Action<TElement> action)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(action, "action");

            foreach (TElement item in enumerable)
            {
                action(item);
            }
        }

        /// <summary>
        /// The compiler picks this overload over the non-generic one when the argument is
        /// statically an IEnumerable&lt;TElement&gt;, so no casts happen.
        /// </summary>
        public static void ForEach<TElement>(IEnumerable<TElement> enumerable, Action<TElement> action)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(action, "action");

            foreach (TElement item in enumerable)
            {
                action(item);
            }
        }

        /// <summary>
        /// Index-based walk over a non-generic list, with Count read once before the loop. Items
        /// that action appends during the walk are not visited.
        /// </summary>
        public static void ForEach<TElement>(IList list, Action<TElement> action)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(action, "action");

            int count = list.Count;
            var elements = list as IList<TElement>;
            if (elements != null)
            {
                for (int i = 0; i < count; i++)
                {
                    action(elements[i]);
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    action((TElement)list[i]);
                }
            }
        }

        /// <summary>
        /// Hands the walk to List&lt;T&gt;.ForEach.
        /// </summary>
        public static void ForEach<TElement>(List<TElement> list, Action<TElement> action)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(action, "action");

            list.ForEach(action);
        }

        /// <summary>
        /// Reads Length once, then visits each slot in index order.
        /// </summary>
        public static void ForEach<TElement>(TElement[] array, Action<TElement> action)
        {
            ArgumentHelper.AssertNotNull(action, "action");

            int length = array.Length;
            for (int i = 0; i < length; i++)
            {
                action(array[i]);
            }
        }

        /// <summary>
        /// Visits elements from last to first. Lower indices come later in the walk, so an action
        /// that removes the element it was just given does not shift any element still to be
        /// visited.
        /// </summary>
        public static void ForEachReverse<TElement>(IList list, Action<TElement> action)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(action, "action");

            var elements = list as IList<TElement>;
            if (elements != null)
            {
                for (int i = elements.Count - 1; i > -1; i--)
                {
                    action(elements[i]);
                }
            }
            else
            {
                for (int i = list.Count - 1; i > -1; i--)
                {
                    action((TElement)list[i]);
                }
            }
        }

        /// <summary>
        /// Returns false at the first element the predicate rejects, and true otherwise, including
        /// for an empty sequence.
        /// </summary>
        public static bool TrueForAll<TElement>(IEnumerable enumerable, Predicate<TElement> predicate)
        {
            ArgumentHelper.AssertNotNull(enumerable, "enumerable");
            ArgumentHelper.AssertNotNull(predicate, "predicate");

            var elements = enumerable as IEnumerable<TElement>;
            if (elements != null)
            {
                foreach (TElement element in elements)
                {
                    if (!predicate(element))
                    {
                        return false;
                    }
                }
            }
            else
            {
                foreach (TElement element in enumerable)
                {
                    if (!predicate(element))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// List variant of TrueForAll. Count is read once before the loop, and the walk stops at
        /// the first rejected element.
        /// </summary>
        public static bool TrueForAll<TElement>(IList list, Predicate<TElement> predicate)
        {
            ArgumentHelper.AssertNotNull(list, "list");
            ArgumentHelper.AssertNotNull(predicate, "predicate");

            var elements = list as IList<TElement>;
            int count = list.Count;
            if (elements != null)
            {
                for (int i = 0; i < count; i++)
                {
                    if (!predicate(elements[i]))
                    {
                        return false;
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    if (!predicate((TElement)list[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Lazily concatenates the sequences in argument order, starting each one only after the
        /// previous one is exhausted. A sequence that implements IEnumerable&lt;TElement&gt; is
        /// read without casts; in any other, foreach casts each item.
        /// </summary>
        public static IEnumerable<TElement> Join<TElement>(params IEnumerable[] enumerables)
        {
            foreach (IEnumerable enumerable in enumerables)
            {
                var elements = enumerable as IEnumerable<TElement>;
                if (elements != null)
                {
                    foreach (TElement element in elements)
                    {
                        yield return element;
                    }
                }
                else
                {
                    foreach (TElement element in enumerable)
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates lists by index, reading each list's Count when its turn comes.
        /// </summary>
        public static IEnumerable<TElement> Join<TElement>(params IList[] lists)
        {
            foreach (IList list in lists)
            {
                // A null entry in lists is skipped rather than stopping the whole join.
                if (list == null)
                {
                    continue;
                }

                int count = list.Count;
                var elements = list as IList<TElement>;
                if (elements != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        yield return elements[i];
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        yield return (TElement)list[i];
                    }
                }
            }
        }

        /// <summary>
        /// Yields the elements of the shorter list that the other list also contains, tested with
        /// Contains, so work grows with the product of the lengths when Contains is a linear scan.
        /// Order follows the shorter list and its duplicates are kept: a = [1, 2, 3, 4], b = [4, 2,
        /// 2] yields 4, 2, 2.
        /// </summary>
        public static IEnumerable<TElement> Intersection<TElement>(IList a, IList b)
        {
            ArgumentHelper.AssertNotNull(a, "a");
            ArgumentHelper.AssertNotNull(b, "b");

            IList smaller, larger;
            // On a tie, a is the list that gets walked.
            if (a.Count > b.Count)
            {
                smaller = b;
                larger = a;
            }
            else
            {
                smaller = a;
                larger = b;
            }

            int count = smaller.Count;
            var typedSmaller = smaller as IList<TElement>;
            var typedLarger = larger as IList<TElement>;
            if (typedSmaller != null)
            {
                if (typedLarger != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (typedLarger.Contains(typedSmaller[i]))
                        {
                            yield return typedSmaller[i];
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        TElement value = typedSmaller[i];
                        if (larger.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
            }
            else if (typedLarger != null)
            {
                for (int i = 0; i < count; i++)
                {
                    var value = (TElement)smaller[i];
                    if (typedLarger.Contains(value))
                    {
                        yield return value;
                    }
                }
            }
            else
            {
                // Neither list is typed here, so membership uses the non-generic Contains on
                // object values, and only the values being yielded are cast to TElement.
                for (int i = 0; i < count; i++)
                {
                    object value = smaller[i];
                    if (larger.Contains(value))
                    {
                        yield return (TElement)value;
                    }
                }
            }
        }

        /// <summary>
        /// Generic version of Intersection: walks the shorter list, with a walked on a tie, and
        /// yields each of its elements that the other list contains, in the shorter list's order.
        /// </summary>
        public static IEnumerable<TElement> Intersection2<TElement>(IList<TElement> a, IList<TElement> b)
        {
            ArgumentHelper.AssertNotNull(a, "a");
            ArgumentHelper.AssertNotNull(b, "b");

            IList<TElement> smaller, larger;
            if (a.Count > b.Count)
            {
                smaller = b;
                larger = a;
            }
            else
            {
                smaller = a;
                larger = b;
            }

            var typedSmaller = smaller;
            var typedLarger = larger;
            if (typedSmaller != null)
            {
                if (typedLarger != null)
                {
                    foreach (TElement value in typedSmaller)
                    {
                        if (typedLarger.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
                else
                {
                    foreach (TElement value in typedSmaller)
                    {
                        if (larger.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
            }
            else if (larger != null)
            {
                foreach (TElement value in smaller)
                {
                    if (typedLarger.Contains(value))
                    {
                        yield return value;
                    }
                }
            }
            else
            {
                foreach (TElement value in smaller)
                {
                    if (larger.Contains(value))
                    {
                        yield return value;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the elements of a not in b, then the elements of b not in a, with duplicates
        /// kept: a = [1, 2, 3], b = [2, 4] yields 1, 3, 4. This method is not an iterator, so its
        /// null checks run at the call, while each Difference sequence runs its own checks only
        /// when enumerated.
        /// </summary>
        public static IEnumerable<TElement> SymmetricDifference<TElement>(IList a, IList b)
        {
            ArgumentHelper.AssertNotNull(a, "a");
            ArgumentHelper.AssertNotNull(b, "b");

            // Both arguments are IEnumerable<TElement>, so the IEnumerable overload of Join is
            // chosen and reads them through its typed branch.
            return Join<TElement>(
                Difference<TElement>(a, b),
                Difference<TElement>(b, a)
            );
        }

        /// <summary>
        /// Yields, in a's order, each element of a that b does not contain. Duplicates in a all
        /// appear: a = [1, 1, 2], b = [2] yields 1, 1.
        /// </summary>
        public static IEnumerable<TElement> Difference<TElement>(IList a, IList b)
        {
            ArgumentHelper.AssertNotNull(a, "a");
            ArgumentHelper.AssertNotNull(b, "b");

            var typedA = a as IList<TElement>;
            var typedB = b as IList<TElement>;
            if (typedA != null)
            {
                if (typedB != null)
                {
                    foreach (TElement value in typedA)
                    {
                        if (!typedB.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
                else
                {
                    foreach (TElement value in typedA)
                    {
                        if (!b.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
            }
            else
            {
                if (typedB != null)
                {
                    foreach (TElement value in a)
                    {
                        if (!typedB.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
                else
                {
                    // Untyped path: membership tests run on object values, and only the yielded
                    // values are cast.
                    foreach (object value in a)
                    {
                        if (!b.Contains(value))
                        {
                            yield return (TElement)value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields every element of the shorter list, duplicates included, then each element of the
        /// longer list that the shorter one lacks. Duplicates within the longer list are not
        /// removed: a = [1, 2], b = [3, 2, 3] yields 1, 2, 3, 3.
        /// </summary>
        public static IEnumerable<TElement> Union<TElement>(IList a, IList b)
        {
            ArgumentHelper.AssertNotNull(a, "a");
            ArgumentHelper.AssertNotNull(b, "b");

            IList smaller, larger;
            // On equal counts a is treated as the shorter list and is emitted first.
            if (a.Count > b.Count)
            {
                smaller = b;
                larger = a;
            }
            else
            {
                smaller = a;
                larger = b;
            }

            var typedSmaller = smaller as IList<TElement>;
            var typedLarger = larger as IList<TElement>;
            if (typedSmaller != null)
            {
                if (typedLarger != null)
                {
                    foreach (TElement value in typedSmaller)
                    {
                        yield return value;
                    }
                    foreach (TElement value in typedLarger)
                    {
                        if (!typedSmaller.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
                else
                {
                    foreach (TElement value in typedSmaller)
                    {
                        yield return value;
                    }
                    foreach (TElement value in larger)
                    {
                        if (!typedSmaller.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
            }
            else
            {
                if (typedLarger != null)
                {
                    foreach (TElement value in smaller)
                    {
                        yield return value;
                    }
                    foreach (TElement value in typedLarger)
                    {
                        if (!smaller.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
                else
                {
                    foreach (TElement value in smaller)
                    {
                        yield return value;
                    }
                    foreach (TElement value in larger)
                    {
                        if (!smaller.Contains(value))
                        {
                            yield return value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// subset must have no items that don't belong in set, otherwise it is false.
        /// </summary>
        public static bool IsSubset<TElement>(IList set, IList subset)
        {
            ArgumentHelper.AssertNotNull(set, "set");
            ArgumentHelper.AssertNotNull(subset, "subset");

            // This runs before any lookup, and counts include duplicates, so subset [1, 1, 1]
            // against set [1, 2] returns false here even though 1 is in set.
            if (subset.Count > set.Count)
            {
                return false;
            }

            // Each subset element is looked up in set with Contains, and the first one not found
            // returns false. An empty subset reaches the final return true.
            var typedSet = set as IList<TElement>;
            var typedSubset = subset as IList<TElement>;
            if (typedSet != null)
            {
                if (typedSubset != null)
                {
                    foreach (TElement value in typedSubset)
                    {
                        if (!typedSet.Contains(value))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    foreach (TElement value in subset)
                    {
                        if (!typedSet.Contains(value))
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                if (typedSubset != null)
                {
                    foreach (TElement value in typedSubset)
                    {
                        if (!set.Contains(value))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    foreach (TElement value in subset)
                    {
                        if (!set.Contains(value))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Requires set to have strictly more items than subset, and &amp;&amp; skips the element
        /// checks when that fails. Set [1, 2, 3] with subset [1, 2] gives true; with subset [3, 2,
        /// 1] it gives false.
        /// </summary>
        public static bool IsProperSubset<TElement>(IList set, IList subset)
        {
            ArgumentHelper.AssertNotNull(set, "set");
            ArgumentHelper.AssertNotNull(subset, "subset");

            return set.Count > subset.Count && IsSubset<TElement>(set, subset);
        }

        /// <summary>
        /// Returns a view, not a copy. The ListRange covers index to the end of list as counted
        /// now, and reads and writes go straight to list.
        /// </summary>
        public static IList<T> SubList<T>(IList<T> list, int index)
        {
            return new ListRange<T>(list, index);
        }

        /// <summary>
        /// View of count elements starting at index, with the same write-through behavior.
        /// </summary>
        public static IList<T> SubList<T>(IList<T> list, int index, int count)
        {
            return new ListRange<T>(list, index, count);
        }

        /// <summary>
        /// Fixed-size window over another IList&lt;T&gt;. Positions are shifted by startIndex and
        /// length is set at construction. Members that would add or remove items throw
        /// NotSupportedException, while the indexer setter still writes into the wrapped list.
        /// </summary>
        private sealed class ListRange<T> : IList<T>
        {
            private readonly int startIndex;
            private readonly int length;
            private readonly IList<T> list;

            /// <summary>
            /// Covers index to the end: for a list of 10 items and index 3, length is 7, positions
            /// 3 to 9. Items added to list later fall outside the window.
            /// </summary>
            public ListRange(IList<T> list, int index) : this(list, index, list.Count - index)
            {
            }

            /// <summary>
            /// Stores the list reference and the bounds; no elements are copied.
            /// </summary>
            public ListRange(IList<T> list, int index, int length)
            {
                this.list = list;
                this.startIndex = index;
                this.length = length;
            }

            /// <summary>
            /// Returns the position of the first equal item within the window, counted from the
            /// window start, or -1.
            /// </summary>
            public int IndexOf(T item)
            {
                // An empty window has nothing to search, and FindIndex would otherwise be handed
                // startIndex - 1 as the last index to check.
                if (length == 0)
                {
                    return -1;
                }

                // The cast to non-generic IList throws InvalidCastException for a list type that
                // lacks it. Inside FindIndex the same object casts back to IList<T>, so elements
                // are read without casts. The predicate matches null to null and otherwise uses
                // item.Equals, so equality follows T's Equals override.
                int index = ListHelper.FindIndex<T>((IList)list, startIndex, length, x => (item != null) ? item.Equals(x) : x == null);
                if (index <= -1)
                {
                    return -1;
                }

                // Converts the whole-list index to a window position: a match at 7 with startIndex
                // 5 returns 2.
                return index - startIndex;
            }

            public void Insert(int index, T item)
            {
                // Refused because the window's startIndex and length are fixed.
                throw new NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            public T this[int index]
            {
                // Window position index maps to startIndex + index in the wrapped list; the setter
                // changes that list.
                get { return list[startIndex + index]; }
                set { list[startIndex + index] = value; }
            }

            public void Add(T item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(T item)
            {
                // Uses IndexOf's equality, so a null item matches a null element in the window.
                return IndexOf(item) > -1;
            }

            /// <summary>
            /// Copies the window's elements in order into array starting at arrayIndex, reading the
            /// wrapped list directly.
            /// </summary>
            public void CopyTo(T[] array, int arrayIndex)
            {
                int end = startIndex + length;
                int i = startIndex;
                while (i < end)
                {
                    array[arrayIndex] = list[i];
                    i++;
                    arrayIndex++;
                }
            }

            public int Count
            {
                get { return length; }
            }

            public bool IsReadOnly
            {
                // Reported as read-only because add, insert, remove and clear throw.
                get { return true; }
            }

            public bool Remove(T item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Reads the wrapped list at each step instead of taking a snapshot, so changes made to
            /// it during enumeration are seen.
            /// </summary>
            public IEnumerator<T> GetEnumerator()
            {
                for (int i = startIndex, end = startIndex + length; i < end; i++)
                {
                    yield return list[i];
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                // Non-generic enumeration forwards to the typed iterator.
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Flattens a parent sequence into the children that getChildren returns for each parent,
        /// in order. getChildren is called for a parent only when enumeration reaches it. Parents
        /// [A, B] with children [a1, a2] and [b1] yield a1, a2, b1.
        /// </summary>
        public static IEnumerable<ChildType> Expand<ParentType, ChildType>(IEnumerable<ParentType> list, Converter<ParentType, IEnumerable<ChildType>> getChildren)
        {
            foreach (var parent in list)
            {
                foreach (var child in getChildren(parent))
                {
                    yield return child;
                }
            }
        }

    }
}
