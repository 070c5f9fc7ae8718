/*
 * Wraps Object.Instantiate in a fluent builder. SpawnGameObject returns a fresh builder, and each
 * setter stores one setting and returns that same builder for chaining. Spawn then clones the
 * given prefab using whatever was set and the field defaults for the rest.
 */
using System;
using UnityEngine;

namespace WeldeRen.Scripts.Gameobjectt
{
    public class CustomInstantiate
    {
        public static CustomInstantiateBuilder SpawnGameObject()
        {
            return new CustomInstantiateBuilder();
        }
        
        public class CustomInstantiateBuilder
        {
            private Transform _parent;
            private Vector3 _position = Vector3.zero;
            private Quaternion _rotation = Quaternion.identity;
            private Vector3 _scale = Vector3.one;
            /// <summary>
            /// The GUID is made once per builder, so every object spawned from one builder gets the
            /// same name unless Name is called in between.
            /// </summary>
            private string _name = Guid.NewGuid().ToString();

            public CustomInstantiateBuilder Parent(Transform parent)
            {
                _parent = parent;
                return this;
            }

            public CustomInstantiateBuilder Position(Vector3 position)
            {
                _position = position;
                return this;
            }

            public CustomInstantiateBuilder Rotation(Quaternion rotation)
            {
                _rotation = rotation;
                return this;
            }

            public CustomInstantiateBuilder Scale(Vector3 scale)
            {
                _scale = scale;
                return this;
            }

            public CustomInstantiateBuilder Name(string name)
            {
                _name = name;
                return this;
            }

            public GameObject Spawn(GameObject gameObject)
            {
                // Position and rotation are world values even when a parent is given. Scale is
                // applied afterwards as localScale, so it is relative to the parent.
                GameObject instantiatedGameObject = UnityEngine.Object.Instantiate(gameObject, _position, _rotation, _parent);
                instantiatedGameObject.name = _name;
                instantiatedGameObject.transform.localScale = _scale;
                return instantiatedGameObject;
            }
        }
    }
}
