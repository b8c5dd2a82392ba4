using System.Collections.Generic;
using UnityEngine;
using Vietnam.GameSystems;
using Xunit;

namespace Vietnam.Tests
{
    /// <summary>The rules held by the project's own helper classes that the jobs rest on.</summary>
    public class ProjectClassTests : GameTest
    {
        [Fact]
        public void PoolHandsBackWhatWasReturned()
        {
            GameObject prefab = Engine.CreatePrefab("Pin");
            List<string> calls = new List<string>();
            AutoPrefabPool<GameObject> pool = new AutoPrefabPool<GameObject>(prefab, put => calls.Add("put"), get => calls.Add("get"), 1);

            GameObject first = pool.Get();
            Assert.True(first.activeSelf);
            GameObject second = pool.Get();
            Assert.NotSame(first, second);
            pool.Return(first);
            Assert.False(first.activeSelf);
            Assert.Same(first, pool.Get());
            pool.ReturnAll();
            Assert.False(second.activeSelf);
            Assert.True(pool.Contains(second));
            Assert.False(pool.Contains(prefab));
            Assert.Equal(new[] { "put", "get", "get", "put", "get", "put", "put" }, calls);
        }

        [Fact]
        public void WeightedSelectionNeverPicksAZeroWeight()
        {
            int[] weights = { 0, 3, 0, 1, 0 };
            List<int> indices = new List<int> { 0, 1, 2, 3, 4 };
            int[] picked = new int[5];
            for (int i = 0; i < 400; i++)
                picked[Utils.WeightedSelectionIndex(indices, 4, index => weights[index])]++;
            Assert.Equal(0, picked[0] + picked[2] + picked[4]);
            Assert.True(picked[1] > picked[3]);
            Assert.Equal(3, Utils.WeightedSelection(new[] { 1, 3 }, 4, w => w == 3 ? 4 : 0));
        }

        [Fact]
        public void ClickWithoutMovementIsAPressAndATapNotADrag()
        {
            InputController input = null;
            Engine.Build(() => input = new GameObject("Input").AddComponent<InputController>());
            List<string> events = new List<string>();
            input.OnPress += p => events.Add("press " + ((MouseInfo)p).MouseButtonID);
            input.OnTap += p => events.Add("tap");
            input.OnDrag += p => events.Add("drag");

            Engine.SetMousePosition(new Vector3(300, 200, 0));
            Engine.Step();
            Engine.SetMouseButton(0, true);
            Engine.Step();
            Engine.SetMouseButton(0, false);
            Engine.Step();
            Assert.Equal(new[] { "press 0", "tap" }, events);
        }
    }
}
