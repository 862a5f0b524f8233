'use strict';
// Part of the SQL Server stand-in: splits T-SQL text into tokens.
// Kinds: word, ident ([x] or "x"), str ('x' or N'x'), num, var (@x), sysvar (@@x), temp (#x), op.

const OPS = ['<>', '!=', '>=', '<=', '!<', '!>', '+=', '-=', '*=', '/=', '::'];
const COMPARE = OPS.slice(0, 6);

function tokenize(sql) {
  const tokens = [];
  let i = 0;
  const n = sql.length;
  while (i < n) {
    const c = sql[i];
    if (/\s/.test(c)) { i++; continue; }
    if (c === '-' && sql[i + 1] === '-') { while (i < n && sql[i] !== '\n') i++; continue; }
    if (c === '/' && sql[i + 1] === '*') {
      let depth = 1; i += 2;
      while (i < n && depth > 0) {
        if (sql[i] === '/' && sql[i + 1] === '*') { depth++; i += 2; } else if (sql[i] === '*' && sql[i + 1] === '/') { depth--; i += 2; } else i++;
      }
      continue;
    }
    const start = i;
    if (c === "'" || ((c === 'N' || c === 'n') && sql[i + 1] === "'")) {
      if (c !== "'") i++;
      i++;
      let s = '';
      for (;;) {
        if (i >= n) throw new Error('Unclosed quotation mark after the character string');
        if (sql[i] === "'") { if (sql[i + 1] === "'") { s += "'"; i += 2; continue; } i++; break; }
        s += sql[i++];
      }
      tokens.push({ k: 'str', v: s, pos: start });
      continue;
    }
    if (c === '[' || c === '"') {
      const close = c === '[' ? ']' : '"';
      i++;
      let s = '';
      for (;;) {
        if (i >= n) throw new Error('Unclosed identifier');
        if (sql[i] === close) { if (sql[i + 1] === close) { s += close; i += 2; continue; } i++; break; }
        s += sql[i++];
      }
      tokens.push({ k: 'ident', v: s, u: s.toUpperCase(), pos: start });
      continue;
    }
    if (/[0-9]/.test(c) || (c === '.' && /[0-9]/.test(sql[i + 1] || ''))) {
      if (c === '0' && /[xX]/.test(sql[i + 1] || '')) {
        i += 2; while (i < n && /[0-9a-fA-F]/.test(sql[i])) i++;
        tokens.push({ k: 'num', v: parseInt(sql.slice(start + 2, i) || '0', 16), pos: start });
        continue;
      }
      while (i < n && /[0-9]/.test(sql[i])) i++;
      if (sql[i] === '.') { i++; while (i < n && /[0-9]/.test(sql[i])) i++; }
      if (/[eE]/.test(sql[i] || '') && /[-+0-9]/.test(sql[i + 1] || '')) {
        i += 2; while (i < n && /[0-9]/.test(sql[i])) i++;
      }
      const text = sql.slice(start, i);
      tokens.push({ k: 'num', v: Number(text), text, pos: start });
      continue;
    }
    if (c === '@' || c === '#' || /[A-Za-z_\u00C0-\uFFFF]/.test(c)) {
      let kind = 'word';
      if (c === '@' && sql[i + 1] === '@') { kind = 'sysvar'; i += 2; } else if (c === '@') { kind = 'var'; i++; } else if (c === '#') { kind = 'temp'; i++; while (sql[i] === '#') i++; }
      while (i < n && /[A-Za-z0-9_@#$\u00C0-\uFFFF]/.test(sql[i])) i++;
      const text = sql.slice(start, i);
      const name = kind === 'word' ? text : text.replace(/^[@#]+/, '');
      tokens.push({ k: kind, v: name, u: name.toUpperCase(), pos: start });
      continue;
    }
    const two = sql.substr(i, 2);
    if (OPS.includes(two)) { tokens.push({ k: 'op', v: two, pos: start }); i += 2; continue; }
    // SQL Server takes a comparison with blanks inside it ('> =', '< >', '! =') as the operator.
    if ('<>!'.includes(c)) {
      let j = i + 1;
      while (j < n && /\s/.test(sql[j])) j++;
      if (j > i + 1 && COMPARE.includes(c + sql[j])) { tokens.push({ k: 'op', v: c + sql[j], pos: start }); i = j + 1; continue; }
    }
    tokens.push({ k: 'op', v: c, pos: start });
    i++;
  }
  return tokens;
}

module.exports = { tokenize };
