// Replacement for the app's conversion server (http://apps.example/furigana/furigana_v1.php), which can't be had:
// on 127.0.0.1 (PORT, default 8790) it answers the app's requests as an HTTP proxy receives them.
'use strict';
const http = require('http');
const path = require('path');
const crypto = require('crypto');
const kuromoji = require('kuromoji');
const japanese = require('japanese');

const SALT = 'SIGNING_SALT_PLACEHOLDER'; // what NetworkIO signs the text with
const SYSTEMS = { 'hepburn-t': 'traditional hepburn', 'hepburn-m': 'modified hepburn', nihon: 'nihon', kunrei: 'kunrei' };
const KANJI = /[\u3005\u3400-\u9fff]/, KATAKANA = /^[\u30a0-\u30ff]+$/, JAPANESE = /[\u3005\u3040-\u30ff\u3400-\u9fff]/;

const escape = s => s.replace(/[&<>"]/g, c => `&#${c.charCodeAt(0)};`);
const ruby = (word, reading) => `<ruby>${escape(word)}<rt>${escape(reading)}</rt></ruby>`;

function furigana(word, reading, katakana) {
	if (katakana && KATAKANA.test(word)) return ruby(word, reading);
	if (!KANJI.test(word)) return escape(word);
	let end = 0; // kana that the word and its reading both end with stay outside the ruby
	while (end < word.length - 1 && word[word.length - 1 - end] === reading[reading.length - 1 - end]) end++;
	return ruby(word.slice(0, word.length - end), reading.slice(0, reading.length - end)) + escape(word.slice(word.length - end));
}

function convert(form, tokenizer) {
	const html = form.text.split(/\r?\n/).map(line => tokenizer.tokenize(line).map(token => {
		const word = token.surface_form, reading = japanese.hiraganize(token.reading || word);
		if (form.type !== 'romaji') return furigana(word, reading, form.notatekata === 'true');
		return JAPANESE.test(word) ? ruby(word, japanese.romanize(reading, SYSTEMS[form.romaji] || SYSTEMS['hepburn-m'])) : escape(word);
	}).join('')).join('<br>');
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
			if (req.method !== 'POST' || new URL(req.url, 'http://localhost').pathname !== '/furigana/furigana_v1.php')
				return res.writeHead(404).end();
			const form = Object.fromEntries(new URLSearchParams(body)), text = form.text || '';
			const signed = crypto.createHash('md5').update(text + SALT).digest('hex') === form.sign;
			res.writeHead(200, { 'Content-Type': 'application/json; charset=utf-8' });
			res.end(JSON.stringify({ success: signed, origlength: text.length, data: signed ? convert({ ...form, text }, tokenizer) : '' }));
		});
	}).listen(port, '127.0.0.1', () => console.log(`listening on 127.0.0.1:${port}`));
});
