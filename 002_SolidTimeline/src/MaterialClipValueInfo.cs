using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.VFX;
#if UNITY_EDITOR
using UnityEditor;
#endif


namespace Solid.Timeline
{
    [Serializable]
    public class MaterialClipValueInfo : IComparable<MaterialClipValueInfo>
    {
        public ClipType Type;
        public Material ValueMaterial;
        public string PropertyName;

        protected bool propertyNameIsValid;

        public bool PropertyNameIsValid { get => propertyNameIsValid;
            set => propertyNameIsValid = value;
        }

        public Texture2D ValueTexture;
        public bool OverrideStart;
        public bool OverrideEnd;

        public bool UseHDRColorPicker;
        public Color ValueColor
        {
            get
            {
                if (Animate)
                {
                    if (UseHDRColorPicker)
                        return ColorEndHDR;
                    else
                        return ColorEndNormal;
                }
                else
                {
                    if (UseHDRColorPicker)
                        return ValueColorHDR;
                    else
                        return ValueColorNormal;

                }

            }
        }

        public float ValueFloat;
        public Vector4 ValueVector4;
        public Vector3 ValueVector3;
        public Vector2 ValueVector2;

        [ColorUsage(true, true)]
        [SerializeField]
        public Color ValueColorHDR;
        [SerializeField]
        public Color ValueColorNormal;

        public float FloatStart;
        public float FloatEnd;
        public Vector4 Vector4Start;
        public Vector4 Vector4End;
        public Vector3 Vector3Start;
        public Vector3 Vector3End;
        public Vector2 Vector2Start;
        public Vector2 Vector2End;
        [ColorUsage(true, true)]
        public Color ColorStartHDR;
        [ColorUsage(true, true)]
        public Color ColorEndHDR;
        public Color ColorStartNormal;
        public Color ColorEndNormal;

        public Color ColorStart
        {
            get
            {
                if (UseHDRColorPicker)
                    return ColorStartHDR;
                else
                    return ColorStartNormal;

            }
        }
        public Color ColorEnd
        {
            get
            {
                if (UseHDRColorPicker)
                    return ColorEndHDR;
                else
                    return ColorEndNormal;

            }
        }

        public bool Animate;

        public AnimationCurve AnimationCurve = new AnimationCurve(new Keyframe[]
        {
            new Keyframe() { time = 0, value = 0 },
            new Keyframe() { time = 1, value = 1 }
        });

        private List<string> possiblePropertyNames = new List<string>();
        private List<ClipType> possibleClipTypes = new List<ClipType>();
        

        public List<ClipType> PossibleClipTypes { get => possibleClipTypes; set => possibleClipTypes = value; }
        public List<string> PossiblePropertyNames { get => possiblePropertyNames; set => possiblePropertyNames = value; }

        public Color GetPropertyColor()
        {
            if (PropertyNameIsValid)
                return Color.green;
        
            return Color.red;
        }

        private void OnValueColorHDRChanged(Color color)
        {
            if (ValueColorNormal != color)
                ValueColorNormal = color;
        }
        private void OnValueColorNormalChanged(Color color)
        {
            if (ValueColorHDR != color)
                ValueColorHDR = color;
        }
        private void OnColorStartHDRChanged(Color color)
        {
            if (ColorStartNormal != color)
                ColorStartNormal = color;

        }
        private void OnColorStartNormalChanged(Color color)
        {
            if (ColorStartHDR != color)
                ColorStartHDR = color;

        }
        private void OnColorEndHDRChanged(Color color)
        {
            if (ColorEndNormal != color)
                ColorEndNormal = color;

        }
        private void OnColorEndNormalChanged(Color color)
        {
            if (ColorEndHDR != color)
                ColorEndHDR = color;

        }

        public int CompareTo(MaterialClipValueInfo other)
        {
            // A null value means that this object is greater.
            if (other == null)
                return 1;
            else if (Type == ClipType.SetMaterial && other.Type != ClipType.SetMaterial)
                return -1;
            else if (Type != ClipType.SetMaterial && other.Type == ClipType.SetMaterial)
                return 1;
            else
                return 0;

        }
        IEnumerable GetPossiblePropertyNames()
        {
            return PossiblePropertyNames;
        }
        IEnumerable GetPossibleClipTypes()
        {
            return PossibleClipTypes;
        }
        public void UnsetPossiblePropertyNames()
        {
            PossiblePropertyNames.Clear();
        }
        public void SetPossiblePropertyNames(Material material, ClipType clipType)
        {
            possiblePropertyNames.Clear();
            switch (clipType)
            {
                case ClipType.SetFloat:
                    possiblePropertyNames.AddRange(material.GetPropertyNames(MaterialPropertyType.Float));
                    break;
                case ClipType.SetColor:
                case ClipType.SetVector4:
                case ClipType.SetVector3:
                case ClipType.SetVector2:
                    possiblePropertyNames.AddRange(material.GetPropertyNames(MaterialPropertyType.Vector));
                    break;
                case ClipType.SetTexture:
                    possiblePropertyNames.AddRange(material.GetPropertyNames(MaterialPropertyType.Texture));
                    break;
            }
        }

		public void SetPossiblePropertyNames(VisualEffect visualEffect, ClipType clipType)
		{
            var exposedProperties = new List<VFXExposedProperty>();
            visualEffect.visualEffectAsset.GetExposedProperties(exposedProperties);
            possiblePropertyNames.Clear();
            foreach (var prop in exposedProperties)
            {
                switch (clipType)
                {
					case ClipType.SetColor:
                        if (prop.type != typeof(Vector4))
                            continue;
                        break;
                    case ClipType.SetFloat:
                        if (prop.type != typeof(float))
                            continue;
                        break;
                    case ClipType.SetVector4:
                        if (prop.type != typeof(Vector4))
                            continue;
                        break;
                    case ClipType.SetVector3:
                        if (prop.type != typeof(Vector3))
                            continue;
                        break;
                    case ClipType.SetVector2:
                        if (prop.type != typeof(Vector2))
                            continue;
                        break;
                    case ClipType.SetTexture:
                        if (prop.type != typeof(Texture))
                            continue;
                        break;
                    default:
                        break;
                }
                possiblePropertyNames.Add(prop.name);

            }
        }

        public enum ClipType
        {
            SetFloat,
            SetVector4,
            SetColor,
            SetTexture,
            SetMaterial,
			SetVector3,
			SetVector2,
		}
    }





}
