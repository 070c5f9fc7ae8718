using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Cinemachine;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Runs one command a line as a player's input and prints what a player would see. A bad command or
    /// path prints one error line and the session goes on.
    /// </summary>
    public class Host
    {
        private readonly TextWriter output;

        public Host(TextWriter output)
        {
            this.output = output;
        }

        public void Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line[..space];
            string rest = space < 0 ? "" : line[(space + 1)..].Trim();
            try
            {
                Execute(command, rest);
            }
            catch (Exception exception)
            {
                output.WriteLine($"error: {exception.Message}");
            }
        }

        private void Execute(string command, string rest)
        {
            switch (command)
            {
                case "wait":
                    Engine.Run(Number(rest));
                    break;
                case "type":
                    (GameObject field, string text) = Split(rest, g => g.GetComponent<TMP_InputField>() != null);
                    field.GetComponent<TMP_InputField>().text = text;
                    Engine.Frame();
                    break;
                case "click":
                    Click(Find(rest));
                    break;
                case "select":
                    (GameObject dropdown, string item) = Split(rest, g => g.GetComponent<CustomDropdown>() != null);
                    dropdown.GetComponent<CustomDropdown>().ChangeDropdownInfo((int)Number(item));
                    Engine.Frame();
                    break;
                case "slide":
                    (GameObject slider, string value) = Split(rest, g => g.GetComponent<Slider>() != null);
                    slider.GetComponent<Slider>().value = Number(value);
                    Engine.Frame();
                    break;
                case "key":
                    Hold(Enum.Parse<KeyCode>(rest, true), 0);
                    break;
                case "hold":
                    string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Hold(Enum.Parse<KeyCode>(words[0], true), Number(words[1]));
                    break;
                case "mouse":
                    string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Engine.MoveMouse(new Vector2(Number(xy[0]), Number(xy[1])));
                    Engine.Frame();
                    break;
                case "scroll":
                    Engine.Scroll(Number(rest));
                    Engine.Frame();
                    break;
                case "drag":
                    Hold(KeyCode.Mouse0, Number(rest));
                    break;
                case "hover":
                    Engine.Hover(rest.Length == 0 ? null : Find(rest));
                    Engine.Frame();
                    break;
                case "screen":
                    foreach (GameObject root in rest.Length == 0 ? Engine.Roots.Where(r => r.activeSelf).ToArray() : new[] { Find(rest) })
                    {
                        Print(root, 0);
                    }
                    break;
                default:
                    throw new ArgumentException($"unknown command '{command}'");
            }
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static GameObject Find(string path) =>
            GameObject.Find(path) ?? throw new ArgumentException($"no active object at '{path}'");

        /// <summary>Splits "PATH REST" where the path may hold spaces: the first prefix naming a fitting object.</summary>
        private static (GameObject, string) Split(string text, Func<GameObject, bool> fits)
        {
            for (int at = text.IndexOf(' '); at > 0; at = text.IndexOf(' ', at + 1))
            {
                GameObject found = GameObject.Find(text[..at]);
                if (found != null && fits(found)) return (found, text[(at + 1)..]);
            }
            throw new ArgumentException($"no fitting object in '{text}'");
        }

        /// <summary>A click: the pointer is over the object for that frame only.</summary>
        private void Click(GameObject target)
        {
            Engine.Hover(target);
            try
            {
                if (target.GetComponent<Button>() is Button button) button.onClick.Invoke();
                else if (target.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = !toggle.isOn;
                else throw new ArgumentException($"'{target.name}' is neither a button nor a toggle");
            }
            finally
            {
                Engine.Frame();
                Engine.Hover(null);
            }
        }

        private static void Hold(KeyCode key, float seconds)
        {
            Engine.Press(key);
            Engine.Frame();
            Engine.Run(seconds - Time.deltaTime);
            Engine.Release(key);
            Engine.Frame();
        }

        private void Print(GameObject gameObject, int depth)
        {
            Transform transform = gameObject.transform;
            string line = $"{new string(' ', depth * 2)}{gameObject.name}  pos {transform.position} rot {transform.rotation.eulerAngles}";
            if (transform.localScale != Vector3.one) line += $"  scale {transform.localScale}";
            foreach (Component component in gameObject.GetComponents<Component>())
            {
                line += component switch
                {
                    TMP_InputField field => $"  input \"{field.text}\"",
                    TextMeshProUGUI text => $"  text \"{text.text}\"",
                    UnityEngine.UI.Image image => $"  image {image.sprite?.name ?? "none"} {image.color}",
                    SpriteRenderer renderer => $"  sprite {renderer.sprite?.name ?? "none"} {renderer.color} order {renderer.sortingOrder}",
                    Camera camera => $"  fov {camera.fieldOfView:F2}",
                    CinemachineVirtualCamera virtualCamera => $"  lens fov {virtualCamera.m_Lens.FieldOfView:F2}",
                    AudioSource source => $"  audio {source.clip?.name ?? "none"} {(source.isPlaying ? "playing" : "stopped")}",
                    Toggle toggle => $"  toggle {(toggle.isOn ? "on" : "off")}",
                    Slider slider => $"  slider {slider.value:F2}",
                    Scrollbar scrollbar => $"  scrollbar {scrollbar.size:F2}",
                    CustomDropdown dropdown => $"  dropdown \"{Choice(dropdown)}\" of [{string.Join(", ", dropdown.dropdownItems.Select(i => i.itemName))}]",
                    Button => "  button",
                    _ => ""
                };
            }
            output.WriteLine(line);
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf) Print(child.gameObject, depth + 1);
            }
        }

        private static string Choice(CustomDropdown dropdown) =>
            dropdown.selectedItemIndex < dropdown.dropdownItems.Count ? dropdown.dropdownItems[dropdown.selectedItemIndex].itemName : "";
    }
}
