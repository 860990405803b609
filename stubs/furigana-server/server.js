// Replacement for the conversion server that the app posts to (http://apps.example/furigana/furigana_v1.php),
// which can't be had. It listens on 127.0.0.1 (PORT, default 8790) and answers the requests that an HTTP
// proxy receives: the words and their readings come from kuromoji's dictionary, romaji from the japanese package.
'use strict';
const http = require('http');
const path = require('path');
const crypto = require('crypto');
const kuromoji = require('kuromoji');
const japanese = require('japanese');

const SALT = 'SIGNING_SALT_PLACEHOLDER'; // what NetworkIO signs the text with
const SYSTEMS = { 'hepburn-t': 'traditional hepburn', 'hepburn-m': 'modified hepburn', nihon: 'nihon', kunrei: 'kunrei' };
const KANJI = /[\u3005\u3400-\u9fff]/;
const KATAKANA = /^[\u30a0-\u30ff]+$/;
const JAPANESE = /[\u3005\u3040-\u30ff\u3400-\u9fff]/;

const escape = s => s.replace(/[&<>"]/g, c => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' })[c]);
const ruby = (word, reading) => `<ruby>${escape(word)}<rt>${escape(reading)}</rt></ruby>`;
const reading = token => japanese.hiraganize(token.reading && token.reading !== '*' ? token.reading : token.surface_form);

function furigana(token, katakana) {
	const word = token.surface_form, read = reading(token);
	if (KATAKANA.test(word) && katakana && read !== word) return ruby(word, read);
	if (!KANJI.test(word) || read === word) return escape(word);
	// kana that the word and its reading both end with stays outside the ruby
	let end = 0;
	while (end < word.length - 1 && end < read.length - 1 && word[word.length - 1 - end] === read[read.length - 1 - end]) end++;
	return ruby(word.slice(0, word.length - end), read.slice(0, read.length - end)) + escape(word.slice(word.length - end));
}

function convert(form, tokenizer) {
	const system = SYSTEMS[form.romaji] || SYSTEMS['hepburn-m'];
	const html = form.text.split(/\r?\n/).map(line => tokenizer.tokenize(line).map(token =>
		form.type === 'romaji'
			? (JAPANESE.test(token.surface_form) ? ruby(token.surface_form, japanese.romanize(reading(token), system)) : escape(token.surface_form))
			: furigana(token, form.notatekata === 'true')).join('')).join('<br>');
	return form.position === 'bottom' ? `<div style="ruby-position: under">${html}</div>` : html;
}

kuromoji.builder({ dicPath: path.join(path.dirname(require.resolve('kuromoji')), '..', 'dict') }).build((err, tokenizer) => {
	if (err) throw err;
	const port = Number(process.env.PORT) || 8790;
	http.createServer((req, res) => {
		let body = '';
		req.setEncoding('utf8');
		req.on('data', chunk => body += chunk);
		req.on('end', () => {
			if (req.method !== 'POST' || new URL(req.url, 'http://localhost').pathname !== '/furigana/furigana_v1.php') {
				res.writeHead(404).end();
				return;
			}
			const form = Object.fromEntries(new URLSearchParams(body));
			const text = form.text || '';
			const signed = crypto.createHash('md5').update(text + SALT, 'utf8').digest('hex') === form.sign;
			res.writeHead(200, { 'Content-Type': 'application/json; charset=utf-8' });
			res.end(JSON.stringify({ success: signed, origlength: text.length, data: signed ? convert({ ...form, text }, tokenizer) : '' }));
		});
	}).listen(port, '127.0.0.1', () => console.log(`listening on 127.0.0.1:${port}`));
});
