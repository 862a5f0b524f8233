'use strict';
// Stand-in for the mail server named by the EmailServer setting: an SMTP server on 127.0.0.1 that
// accepts every message (and any login) and writes it into a folder as <n>.eml, the message as
// received, and <n>.json: from, to, cc, subject, html, text and the attachments (name and text).
// Usage: node server.js FOLDER [PORT]
const fs = require('fs');
const path = require('path');
const { SMTPServer } = require('smtp-server');
const { simpleParser } = require('mailparser');

const folder = process.argv[2] || path.join(__dirname, 'mail');
const port = Number(process.argv[3] || 25);
fs.mkdirSync(folder, { recursive: true });
let count = 0;

const addresses = a => (a ? a.value.map(x => x.address) : []);

const server = new SMTPServer({
  authOptional: true,
  disabledCommands: ['STARTTLS'],
  onAuth: (auth, session, callback) => callback(null, { user: auth.username }),
  onData(stream, session, callback) {
    const chunks = [];
    stream.on('data', c => chunks.push(c));
    stream.on('end', async () => {
      const raw = Buffer.concat(chunks);
      const mail = await simpleParser(raw);
      const name = `${Date.now()}-${++count}`;
      fs.writeFileSync(path.join(folder, name + '.eml'), raw);
      fs.writeFileSync(path.join(folder, name + '.json'), JSON.stringify({
        from: addresses(mail.from)[0] || session.envelope.mailFrom.address,
        to: addresses(mail.to),
        cc: addresses(mail.cc),
        recipients: session.envelope.rcptTo.map(r => r.address),
        subject: mail.subject || '',
        html: mail.html || '',
        text: mail.text || '',
        attachments: mail.attachments.map(a => ({ filename: a.filename, content: a.content.toString('utf8') })),
      }, null, 1));
      callback();
    });
  },
});
server.listen(port, '127.0.0.1', () => console.log(`SMTP stand-in listening on 127.0.0.1:${port}, writing to ${folder}`));
