/*
 * Serves a one-page roulette game and echoes its result. Main writes the embedded page. The page's
 * script lets the visitor choose how many text fields to show, cycles the entered texts on a
 * circle, picks one at random and posts it in the hidden field selectedText of a form aimed at
 * /spin/random. Random reads that field back from the posted form and writes it, HTML-encoded, in
 * a one-line reply. The two handlers share no state; the form field name is the only link between
 * them.
 */
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Server.HTML
{
    public class Spin
    {
        /// <summary>
        /// Attribute values inside use single quotes, which a verbatim string holds as they are; a
        /// double quote here would have to be written twice. configureRoulette builds one text
        /// input per requested count; an empty or zero count builds none but still hides the setup
        /// form. spinRoulette gathers the trimmed, non-empty texts and uses the spinning flag to
        /// ignore clicks while a spin runs. It runs five 2-second phases starting at 0, 2000, 4000,
        /// 6000 and 8000 ms, redrawing every 10, 50, 100, 300 and 750 ms, so the cycling slows
        /// down.
        /// </summary>
        private static string html = @"
<!DOCTYPE html>
<html>
<head>
    <title>Roulette</title>
    <style>
        #container {
            display: flex;
            flex-direction: column;
            align-items: center;
            justify-content: center;
            height: 100vh;
        }
        .input-area {
            margin-bottom: 10px;
        }
        #roulette {
            width: 200px;
            height: 200px;
            border-radius: 50%;
            background-color: red;
            color: white;
            display: flex;
            justify-content: center;
            align-items: center;
            font-size: 24px;
            margin-top: 20px;
            transition: opacity 0.5s ease-in-out;
            cursor: pointer;
        }
    </style>
</head>
<body>
    <div id='container'>
        <h1>Spin the Roulette!</h1>
        <form id='configForm'>
            <label for='inputNumber'>Enter the number of texts:</label>
            <input type='number' id='inputNumber' name='inputNumber' min='1'>
            <button type='button' onclick='configureRoulette()'>Configure</button>
        </form>
        <div id='inputAreas' style='display: none;'></div>
        <div id='roulette' style='display: none;' onclick='spinRoulette()'>Click to Spin!</div>
        <form id='spinForm' method='post' action='/spin/random' style='display: none;'>
            <input type='hidden' name='selectedText' id='selectedTextInput'>
        </form>
    </div>
    <script>
        function configureRoulette() {
            const inputNumber = document.getElementById('inputNumber').value;
            const inputAreas = document.getElementById('inputAreas');
            inputAreas.innerHTML = '';
            
            for (let i = 0; i < inputNumber; i++) {
                const inputArea = document.createElement('div');
                inputArea.classList.add('input-area');
                inputArea.innerHTML = `
                    <label for='text${i}'>Enter text ${i + 1}:</label>
                    <input type='text' id='text${i}' name='text${i}'>
                `;
                inputAreas.appendChild(inputArea);
            }
            
            document.getElementById('configForm').style.display = 'none';
            document.getElementById('inputAreas').style.display = 'block';
            document.getElementById('roulette').style.display = 'flex';
            document.getElementById('spinForm').style.display = 'flex';
        }
        
        let spinning = false;
        function spinRoulette() {
            if (!spinning) {
                spinning = true;
                const texts = document.querySelectorAll('input[type=text]');
                const candidates = [];
                texts.forEach(text => {
                    if (text.value.trim() !== '') {
                        candidates.push(text.value.trim());
                    }
                });
                if (candidates.length > 0) {
                    let counter = 0;
                    const intervals = [10, 50, 100, 300, 750];
                    let timeout = 0;
                    intervals.forEach((interval, index) => {
                        setTimeout(() => {
                            const intervalId = setInterval(() => {
                                document.getElementById('roulette').innerText = candidates[counter % candidates.length];
                                counter++;
                            }, interval);
                            setTimeout(() => {
                                clearInterval(intervalId);
                                if (index === intervals.length - 1) {
                                    const selectedText = candidates[Math.floor(Math.random() * candidates.length)];
                                    document.getElementById('roulette').innerText = selectedText;
                                    document.getElementById('selectedTextInput').value = selectedText;
                                    spinning = false;
                                    document.getElementById('spinForm').submit();
                                }
                            }, 2000); // 2 seconds
                        }, timeout);
                        timeout += 2000; // 2 seconds
                    });
                } else {
                    spinning = false;
                    alert('Please enter at least one text.');
                }
            }
        }
    </script>
</body>
</html>
";
        /// <summary>
        /// Writes the page as it is and reads nothing from the request.
        /// </summary>
        public static async Task Main(HttpContext context)
        {
            await context.Response.WriteAsync(html);
        }

        /// <summary>
        /// The script's final pick is a fresh uniform draw made when the last phase ends at 10 s,
        /// independent of the text last shown, and that pick is what arrives here. Request.Form
        /// works only for form-encoded bodies and throws otherwise. A missing field converts to
        /// null and is shown as empty, and several values under one name come back comma-joined.
        /// </summary>
        public static async Task Random(HttpContext context)
        {
            string selectedText = context.Request.Form["selectedText"];
            // Encoding keeps the posted text from being read as markup: '<b>' is written as
            // '&lt;b&gt;'.
            await context.Response.WriteAsync($"The roulette landed on: {HtmlEncoder.Default.Encode(selectedText ?? string.Empty)}!");
        }
    }
}
